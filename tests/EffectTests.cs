/*
 * xUnit tests that play each effect through Play, on a 20 by 10 buffer unless a test gives another
 * size, with a red then a blue palette entry, and check pixels after a number of ticks. A setup
 * action changes the effect's settings between ResetParms and ResetState; the picture test also
 * changes its file while the effect is running. Most checks count lit pixels, those with any
 * channel above zero, or compare whole ARGB values, so a test fails on a colour that is only close
 * to the expected one.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenriVel.PixelEditor;
using ZenriVel.PixelEditor.Effects;

namespace PixelEditor.Tests
{
    public class EffectTests
    {
        [Fact]
        public void NoneStaysBlack()
        {
            // The 20 by 10 buffer has 200 pixels, and none of them may be lit after five ticks.
            Assert.Equal(0, new Play("None").Ticks(5).LitCount());
        }

        [Fact]
        public void FireLightsTheBottomRowFirst()
        {
            var play = new Play("Fire").Ticks(3);
            // After three ticks every one of the 20 pixels in row 0 is lit, and row 9 has fewer
            // lit.
            Assert.Equal(20, play.LitInRow(0));
            Assert.True(play.LitInRow(0) > play.LitInRow(9));
        }

        [Fact]
        public void SnowflakesSettleOnTheBottomRow()
        {
            // With speed and accumulation each locked to one value, at least one pixel of row 0
            // must be exactly the first palette colour, red, after 80 ticks.
            var play = new Play("Snowflakes", setup: e =>
            {
                ((EffectSnowflakes)e).e_Speed.SetLockedValue(50);
                ((EffectSnowflakes)e).e_Accumulation.SetLockedValue(100);
            }).Ticks(80);
            Assert.Contains(Enumerable.Range(0, 20), x => play.Is(x, 0, Color.Red));
        }

        [Fact]
        public void TextDrawsItsTextInWhite()
        {
            // Red equals blue on white and on black but on neither palette colour, so a pure red
            // or blue pixel anywhere in the 200 fails the check.
            var play = new Play("Text", setup: e => ((EffectText)e).e_Text = "<b>HI</b>").Ticks(2);
            Assert.True(play.LitCount() > 5);
            Assert.All(Enumerable.Range(0, 20), x => Assert.All(Enumerable.Range(0, 10), y =>
                Assert.True(play.Buffer.GetPixel(x, y).R == play.Buffer.GetPixel(x, y).B)));
        }

        [Fact]
        public void CountdownDrawsTheSecondsInTheFirstColour()
        {
            // A pixel of the blue entry has B above zero and fails; red and black pass, over all
            // 200 pixels.
            var play = new Play("Countdown", setup: e => ((EffectCountdown)e).e_Seconds_To_Count = 5).Ticks(2);
            Assert.True(play.LitCount() > 5);
            Assert.All(Enumerable.Range(0, 20), x => Assert.All(Enumerable.Range(0, 10), y =>
                Assert.True(play.Buffer.GetPixel(x, y).G == 0 && play.Buffer.GetPixel(x, y).B == 0)));
        }

        [Fact]
        public void PictureShowsTheImageTheRightWayUp()
        {
            // The two top bitmap rows are red and the two bottom ones blue; on a 4 by 4 buffer
            // bitmap row 0 lands on buffer row 3, so (1, 3) must be red and (1, 0) blue.
            string file = Path.Combine(Path.GetTempPath(), "pe-picture-test.png");
            using (var bitmap = new Bitmap(4, 4))
            {
                for (int x = 0; x < 4; x++)
                    for (int y = 0; y < 4; y++)
                        bitmap.SetPixel(x, y, y < 2 ? Color.Red : Color.Blue);
                bitmap.Save(file, ImageFormat.Png);
            }
            var play = new Play("Picture", 4, 4, e => ((EffectPicture)e).e_Picture_File = file).Ticks(1);
            Assert.True(play.Is(1, 3, Color.Red));
            Assert.True(play.Is(1, 0, Color.Blue));

            // After a numbered sequence, a two-frame GIF (red, then blue, no delay) is loaded once, so it
            // does not show the same frame on every tick.
            string sequence = Path.Combine(Path.GetTempPath(), "pe-sequence-1.png");
            // The copy gives the same picture a file name ending in a number, played for two ticks
            // before the effect is switched to the GIF.
            File.Copy(file, sequence, true);
            string gif = Path.Combine(Path.GetTempPath(), "pe-picture-test.gif");
            Func<byte, byte[]> frame = index => new byte[] { 0x21, 0xF9, 4, 0, 0, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, (byte)(0x44 + index * 8), 1, 0 };
            // The GIF is written byte by byte, so the test needs no image file of its own.
            File.WriteAllBytes(gif, new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0x80, 0, 0, 255, 0, 0, 0, 0, 255, 0x21, 0xFF, 11 }
                .Concat(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0")).Concat(new byte[] { 3, 1, 0, 0, 0 })
                .Concat(frame(0)).Concat(frame(1)).Concat(new byte[] { 0x3B }).ToArray());
            // e_Picture_File is changed after ResetState, while this play is running.
            var picture = new Play("Picture", 4, 4, e => ((EffectPicture)e).e_Picture_File = sequence).Ticks(2);
            ((EffectPicture)picture.Effect).e_Picture_File = gif;
            // Ticks runs inside Select, so each of the three samples of pixel (2, 2) comes one
            // tick later; at least two of them must differ.
            var shown = Enumerable.Range(0, 3).Select(t => picture.Ticks(1).Buffer.GetPixel(2, 2)).ToList();
            Assert.True(shown.Distinct().Count() > 1);
        }

        [Fact]
        public void ColorWashFillsWithThePaletteColourOfTheTime()
        {
            // With StartEndColors on and one red-to-blue entry, tick 50 of the 100 is expected to
            // give 128, 0, 128, half of each channel with 127.5 counted as 128, on all 200 pixels.
            var play = new Play("ColorWash");
            play.Buffer.ClearPalette();
            play.Buffer.AddPaletteEntry(Color.Red, Color.Blue, true);
            play.Buffer.StartEndColors = true;
            play.Ticks(50);
            Color expected = play.Buffer.GetColor(0);
            Assert.Equal(Color.FromArgb(128, 0, 128).ToArgb(), expected.ToArgb());
            Assert.Equal(200, Enumerable.Range(0, 20).Sum(x => Enumerable.Range(0, 10).Count(y => play.Is(x, y, expected))));

            // A single row or column is its own centre, so a centre-on fade leaves it at full brightness.
            var row = new Play("ColorWash", 20, 1, e => ((EffectColorWash)e).e_Vertical_Fade = EffectColorWash.ColorWashVertical.center_on).Ticks(1);
            // The 20 by 1 row must have all 20 pixels lit, and the 1 by 10 column must be pure red
            // at (0, 3).
            Assert.Equal(20, row.LitInRow(0));
            var column = new Play("ColorWash", 1, 10, e => ((EffectColorWash)e).e_Horizontal_Fade = EffectColorWash.ColorWashHorizontal.center_on).Ticks(1);
            Assert.True(column.Is(0, 3, Color.Red));
        }

        [Fact]
        public void LinesVerticalDrawsEverySpacingColumns()
        {
            // With speed locked at 0, columns 0, 4, 8, 12 and 16 must be lit in all 10 rows and
            // the rest dark, with column 0 blue and column 4 red.
            var play = new Play("LinesVertical", setup: e => ((EffectLinesVertical)e).e_Speed.SetLockedValue(0)).Ticks(2);
            for (int x = 0; x < 20; x++)
                Assert.Equal(x % 4 == 0 ? 10 : 0, Enumerable.Range(0, 10).Count(y => play.Lit(x, y)));
            Assert.True(play.Is(0, 0, Color.Blue) && play.Is(4, 0, Color.Red));
        }

        [Fact]
        public void CurtainFromTheCentreClosesFromBothSides()
        {
            // Closing from the centre once, fitted to the 100 ticks Play gives, and stopped after
            // 50.
            var play = new Play("Curtain", setup: e =>
            {
                var c = (EffectCurtain)e;
                c.e_Curtain_Edge = EffectCurtain.CurtainEdge.center;
                c.e_Movement = EffectCurtain.CurtainMovement.close;
                c.e_Repeat_Mode = EffectCurtain.CurtainRepeatMode.once_fit_to_duration;
            }).Ticks(50);
            // Half way through, each side covers half of its half.
            Assert.True(play.Lit(0, 5) && play.Lit(4, 5) && play.Lit(15, 5) && play.Lit(19, 5));
            // Columns 5, 10 and 14 must still be dark while 0, 4, 15 and 19 are lit.
            Assert.False(play.Lit(5, 5) || play.Lit(10, 5) || play.Lit(14, 5));
        }

        [Fact]
        public void GarlandsPileUpOnceOrKeepRepeating()
        {
            // Sets the repeat mode on the Garland effect the setup receives.
            Action<EffectBaseClass, EffectBaseClass.RepeatMode> mode = (e, m) => ((EffectGarland)e).e_Repeat_Mode = m;
            var once = new Play("Garland", setup: e => mode(e, EffectBaseClass.RepeatMode.once_at_speed)).Ticks(60);
            // Played once at speed, all 200 pixels are lit after 60 ticks.
            Assert.Equal(200, once.LitCount());
            var repeat = new Play("Garland", setup: e => mode(e, EffectBaseClass.RepeatMode.repeat_at_speed));
            // Ticks runs inside the predicate, so each item checked is one more tick and the
            // search stops at the first match: some tick past 30 must show fewer than 200 lit
            // pixels.
            Assert.Contains(Enumerable.Range(0, 60), i => repeat.Ticks(1).LitCount() < 200 && repeat.Buffer.EffectTick > 30);

            // Fitted to the duration, the pile of rows or of columns is complete at the last tick.
            foreach (var fill in new[] { EffectGarland.GarlandFill.bottom_to_top, EffectGarland.GarlandFill.left_to_right })
            {
                // Each fill plays exactly the 100 ticks Play passes to StartEffect.
                var fitted = new Play("Garland", setup: e =>
                {
                    mode(e, EffectBaseClass.RepeatMode.once_fit_to_duration);
                    ((EffectGarland)e).e_Garland_Fill = fill;
                }).Ticks(100);
                Assert.Equal(200, fitted.LitCount());
            }
        }

        [Fact]
        public void MeteorsStartAtTheTopRow()
        {
            // With the meteor count locked at 100, some pixel of row 9, the top row of the 10,
            // must be lit after 20 ticks.
            var play = new Play("Meteors", setup: e => ((EffectMeteors)e).e_Meteor_Count.SetLockedValue(100)).Ticks(20);
            Assert.True(play.LitInRow(9) > 0);
        }

        [Theory]
        [InlineData("Butterfly")]
        [InlineData("Pinwheel")]
        [InlineData("Spirals")]
        [InlineData("Twinkle")]
        public void DrawsSomething(string name)
        {
            // These effects only have to light one pixel within 40 ticks.
            var play = new Play(name).Ticks(40);
            Assert.True(play.LitCount() > 0);
        }

        [Fact]
        public void PinwheelShadedFromTheCentreDrawsWhenTheTipIsOnTheCentre()
        {
            // Arm length locked at 1 with inner-and-outer colouring; after two ticks pixel (9, 5),
            // near the middle of the 20 by 10 buffer, must be red.
            var play = new Play("Pinwheel", setup: e =>
            {
                ((EffectPinwheel)e).e_Color_Mode = EffectPinwheel.PinwheelColorMode.inner_and_outer;
                ((EffectPinwheel)e).e_Arm_Length.SetLockedValue(1);
            }).Ticks(2);
            Assert.True(play.Is(9, 5, Color.Red));
        }

        [Fact]
        public void FireworksAllAtBeginningExplodesInTheFirstFrame()
        {
            // With the all_at_beginning rate, at least one pixel must be lit after one tick.
            var play = new Play("Fireworks", setup: e => ((EffectFireworks)e).e_Rate_Change = EffectFireworks.FireworksRateChange.all_at_beginning).Ticks(1);
            Assert.True(play.LitCount() > 0);
        }
    }
}

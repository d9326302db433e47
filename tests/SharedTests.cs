/*
 * Tests the shared effect buffer and colour helpers: bounds-checked drawing and hue wrap, bitmap
 * loading with its row flip and offset, two-colour blending, palette colour choice over time, and
 * palette round trips through text and XML. Each test builds its own small buffer or palette, so
 * no state carries from one test to another.
 */
using System.Drawing;
using System.IO;
using System.Xml;
using Xunit;
using ZenriVel.DotNetShared;
using ZenriVel.PixelEditor.Effects;

namespace PixelEditor.Tests
{
    public class SharedTests
    {
        [Fact]
        public void CheckThenSetSkipsPointsOutsideAndHuesWrap()
        {
            var buffer = new EffectBufferClass(3, 2);
            // In a 3 by 2 buffer, x can be 0 to 2 and y 0 or 1, so the first three writes fall
            // outside and are skipped without error.
            buffer.CheckThenSetColor(-1, 0, Color.Red);
            buffer.CheckThenSetColor(3, 1, Color.Red);
            buffer.CheckThenSetHSV(0, 2, new HSVValue { hue = 0, saturation = 1, value = 1 });
            buffer.CheckThenSetColor(2, 1, Color.Red);
            Assert.Equal(Color.Red.ToArgb(), buffer.GetPixel(2, 1).ToArgb());
            // A new buffer starts black, and none of the skipped writes landed here.
            Assert.Equal(Color.Black.ToArgb(), buffer.GetPixel(0, 1).ToArgb());

            buffer.SetHue(0, 0, 1.0 + 1.0 / 3);
            // A hue of 4/3 wraps to 1/3, a third of the way round the circle, which is pure green,
            // Color.Lime.
            Assert.Equal(Color.Lime.ToArgb(), buffer.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void LoadBitmapPutsTheTopRowOnTheLastBufferRow()
        {
            var buffer = new EffectBufferClass(2, 3);
            using (var bitmap = new Bitmap(2, 3))
            {
                bitmap.SetPixel(0, 0, Color.Red);
                bitmap.SetPixel(1, 2, Color.Blue);
                buffer.LoadBitmap(bitmap);
                Assert.Equal(Color.Red.ToArgb(), buffer.GetPixel(0, 2).ToArgb());
                // Bitmap row y lands on buffer row height-1-y: bitmap row 0 goes to row 2, and row
                // 2 goes to row 0.
                Assert.Equal(Color.Blue.ToArgb(), buffer.GetPixel(1, 0).ToArgb());

                // Moved one right and one down, the bitmap's first column and last row fall outside.
                buffer.Clear();
                buffer.LoadBitmapOffset(bitmap, 1, 1);
                // The red pixel at bitmap (0,0) moves one column right, to x 1, and one row down,
                // from row 2 to row 1.
                Assert.Equal(Color.Red.ToArgb(), buffer.GetPixel(1, 1).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), buffer.GetPixel(0, 1).ToArgb());
            }
        }

        [Fact]
        public void BlendRunsFromTheFirstColourToTheSecond()
        {
            Assert.Equal(Color.Red.ToArgb(), ColorUtils.Get2ColorBlend(Color.Red, Color.Blue, 0).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), ColorUtils.Get2ColorBlend(new ColorPair(Color.Red, Color.Blue), 1).ToArgb());
            // Halfway, each channel is half of 255, or 127.5, which comes out as 128.
            Assert.Equal(Color.FromArgb(128, 0, 128).ToArgb(), ColorUtils.Get2ColorBlend(Color.Red, Color.Blue, 0.5).ToArgb());
        }

        [Fact]
        public void PaletteColoursFollowTimeRatioOnlyWithStartEndColors()
        {
            var buffer = new EffectBufferClass(1, 1);
            buffer.AddPaletteEntry(Color.Red, Color.Blue, true);
            buffer.AddPaletteEntry(Color.Lime, Color.Lime, false);
            buffer.StartEffect(0, 100);
            buffer.AbsoluteTick = 50;
            // Without StartEndColors the entry gives its first colour, whatever the tick.
            Assert.Equal(Color.Red.ToArgb(), buffer.GetColor(0).ToArgb());
            buffer.StartEndColors = true;
            // At tick 50 of the span 0 to 100, the blend is halfway from red to blue.
            Assert.Equal(Color.FromArgb(128, 0, 128).ToArgb(), buffer.GetColor(0).ToArgb());
            // The inactive entry is not counted, and a missing index gives white.
            Assert.Equal(1, buffer.ColorCount);
            Assert.Equal(Color.White.ToArgb(), buffer.GetColor(1).ToArgb());
        }

        [Fact]
        public void PaletteStringAndXmlRoundTrip()
        {
            var palette = new PaletteClass();
            palette.AddEntry(Color.Red, Color.Blue, true);
            palette.AddEntry(Color.Lime, Color.Yellow, false);
            palette.StartEndColors = true;
            string text = palette.Palette2String();
            // Each entry is written as start colour, end colour and active flag, with entries
            // split by semicolons and the StartEndColors flag last.
            Assert.Equal("FFFF0000,FF0000FF,1;FF00FF00,FFFFFF00,0;1", text);

            var copy = new PaletteClass();
            copy.String2Palette(text);
            Assert.Equal(text, copy.Palette2String());

            var sw = new StringWriter();
            using (var writer = XmlWriter.Create(sw))
            {
                writer.WriteStartElement("palette");
                palette.WriteXmlCollections(writer);
                writer.WriteEndElement();
            }
            var read = new PaletteClass("p1");
            using (var reader = XmlReader.Create(new StringReader(sw.ToString())))
            {
                // Moves the reader onto the palette element before the collections are read.
                reader.MoveToContent();
                read.ReadXmlCollections(reader);
            }
            // The XML keeps the colours but not the StartEndColors flag.
            Assert.Equal("FFFF0000,FF0000FF,1;FF00FF00,FFFFFF00,0;0", read.Palette2String());
        }
    }
}

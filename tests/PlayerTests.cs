/*
 * Starts the main form with arguments naming an effect, its settings and its palette, then checks
 * what it draws, echoes and parses. One test steps the effect through a full cycle; the other
 * imports settings given as keys.
 */
using System.Linq;
using Xunit;
using ZenriVel.PixelEditor;
using ZenriVel.PixelEditor.Effects;

namespace PixelEditor.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Compares ARGB values because Color equality also compares named-colour state, so ==
        /// against Color.Black could fail even on a black pixel.
        /// </summary>
        static bool AnyLit(MainForm form)
        {
            var b = form.buffer;
            return Enumerable.Range(0, b.width).Any(x => Enumerable.Range(0, b.height).Any(y => b.GetPixel(x, y).ToArgb() != System.Drawing.Color.Black.ToArgb()));
        }

        [Fact]
        public void StartsTheNamedEffectWithItsSettingsAndPalette()
        {
            using (var form = new MainForm(new[] { "Fire", "80,R0R90", "FFFF0000,FF0000FF,1;1" }))
            {
                for (int i = 0; i < 3; i++)
                    form.Step();
                Assert.True(AnyLit(form));
                Assert.Equal("Fire \"80,R0R90\" \"FFFF0000,FF0000FF,1;1\"", form.settingsLine.Text);
                Assert.True(form.settingsPanel.Controls.Count > 0);

                // Tick 200 is the last; the next step starts the effect over.
                for (int i = 0; i < 198; i++)
                    form.Step();
                // Three steps plus 198 makes 201, so the tick count has passed the last tick and
                // is back at zero.
                Assert.Equal(0, form.buffer.AbsoluteTick);
            }
        }

        [Fact]
        public void ImportsSettingsByKeyForTheNamedProgramOnly()
        {
            using (var form = new MainForm(new[] { "Fire", "--import", EffectBaseClass.ImportXlights3, "SLIDER_Fire_Height=30", "SLIDER_Fire_HueShift=50" }))
            {
                // Height 30 is taken as given, while a HueShift of 50 is expected as 180.
                Assert.Equal("30,180", form.effect.Parms2String());
            }
            using (var form = new MainForm(new[] { "Fire", "--import", EffectBaseClass.ImportVixen3, "SLIDER_Fire_Height=30" }))
            {
                // Under the other import program the same key is ignored, and Fire keeps its
                // defaults of 50 and 0.
                Assert.Equal("50,0", form.effect.Parms2String());
            }
        }
    }
}

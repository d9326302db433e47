/*
 * Checks how effects turn their settings into text and back, how they import keyed settings from
 * outside programs, how IntRange ramps and clamps, how rectangle movement places a picture, and
 * how the settings panel keeps its controls and the effect's properties in step. The round-trip
 * test finds settings by reflection on properties whose names start with "e_", so it covers every
 * effect that MainForm.EffectNames lists. The movement test renders through Play; the panel test
 * reads controls through the recursive All walk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenriVel.PixelEditor;
using ZenriVel.PixelEditor.Effects;

namespace PixelEditor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void EveryEffectReadsBackTheSettingsItWrites()
        {
            foreach (string name in MainForm.EffectNames)
            {
                var effect = MainForm.CreateEffect(name);
                effect.ResetParms();
                // Each setting gets a non-default value first, so a parser that silently kept its
                // defaults would fail the comparison.
                foreach (var prop in effect.GetType().GetProperties().Where(p => p.Name.StartsWith("e_")))
                {
                    if (prop.PropertyType == typeof(IntRange))
                    {
                        var range = (IntRange)prop.GetValue(effect, null);
                        // Writing the range from Maximum down to Minimum makes it a ramp that runs
                        // backwards.
                        range.FromString("R" + range.Maximum + "R" + range.Minimum);
                    }
                    else if (prop.PropertyType.IsEnum && prop.CanWrite)
                        prop.SetValue(effect, Enum.GetValues(prop.PropertyType).Cast<object>().Last(), null);
                }
                string text = effect.Parms2String();
                var copy = MainForm.CreateEffect(name);
                copy.String2Parms(text);
                Assert.Equal(text, copy.Parms2String());
            }
        }

        [Fact]
        public void ShortOrMalformedSettingsKeepTheDefaults()
        {
            var fire = MainForm.CreateEffect("Fire");
            fire.String2Parms("R1R2R3,90");
            // The malformed first field keeps its default of 50, while the well-formed second
            // field is still read as 90.
            Assert.Equal("50,90", fire.Parms2String());
            fire.String2Parms("70");
            // A field missing from the text falls back to its default rather than to its earlier
            // value: the 90 from the previous call becomes 0.
            Assert.Equal("70,0", fire.Parms2String());

            var lines = MainForm.CreateEffect("LinesVertical");
            lines.String2Parms("sideways,3");
            // An unknown direction name gives Left_to_Right; 3 is read, and the missing last field
            // takes its default of 12.
            Assert.Equal("Left_to_Right,3,12", lines.Parms2String());
        }

        [Fact]
        public void ImportMapsTheKeysOfItsOwnProgram()
        {
            var keys = new Dictionary<string, string> { { "CHECKBOX_ColorWash_HFade", "1" }, { "CHECKBOX_ColorWash_VFade", "0" } };
            var wash = MainForm.CreateEffect("ColorWash");
            wash.ResetParms();
            wash.ImportParms(EffectBaseClass.ImportXlights4, keys);
            // Under xLights 4 these keys change nothing.
            Assert.Equal("full,full", wash.Parms2String());
            wash.ImportParms(EffectBaseClass.ImportXlights3, keys);
            // Under xLights 3, HFade 1 turns the first setting into center_on, and VFade 0 leaves
            // the second at full.
            Assert.Equal("center_on,full", wash.Parms2String());

            var meteors = MainForm.CreateEffect("Meteors");
            meteors.ResetParms();
            meteors.ImportParms(EffectBaseClass.ImportXlights3, new Dictionary<string, string>
                { { "CHOICE_Meteors_Type", "Palette" }, { "CHOICE_Meteors_Effect", "Explode" }, { "SLIDER_Speed", "7" } });
            // The choice values Palette and Explode appear as the lower-case names palette and
            // explode.
            Assert.Equal("palette,10,25,explode,0,17", meteors.Parms2String());

            // Without a direction key, the movement stays as it was.
            foreach (string name in new[] { "Text", "Picture" })
            {
                var moving = MainForm.CreateEffect(name);
                moving.ResetParms();
                // Reflection is used so that one loop can set the movement on both effect types.
                moving.GetType().GetProperty("e_Movement").SetValue(moving, EffectBaseClass.RectangleMovement.up, null);
                moving.ImportParms(EffectBaseClass.ImportXlights3, new Dictionary<string, string> { { "SLIDER_Speed", "20" } });
                // Only the tail is compared, because it holds the movement value that the import
                // must leave alone.
                Assert.EndsWith(",up,0,10,0,50,True", moving.Parms2String());
            }
        }

        [Fact]
        public void IntRangeRampsWhenUnlockedAndClamps()
        {
            var range = new IntRange(0, 50);
            range.FromString("R10R20");
            Assert.Equal("R10R20", range.ToString());
            Assert.Equal(10, range.GetValue(0));
            // A quarter of the way from 10 to 20 is 12.5, which comes out as 13.
            Assert.Equal(13, range.GetValue(0.25));
            // A position past the end stays at the end value, 20.
            Assert.Equal(20, range.GetValue(3));

            range.FromString("80");
            // 80 is above the Maximum of 50 and is clamped to 50.
            Assert.Equal("50", range.ToString());
            Assert.Equal(50, range.GetValue(0.5));
            range.FromString("R5");
            // A malformed value leaves the earlier setting in place.
            Assert.Equal("50", range.ToString());
        }

        static string Picture(int size)
        {
            // Every call writes the same temp file again, filled with red.
            string file = Path.Combine(Path.GetTempPath(), "pe-move-test.png");
            using (var bitmap = new Bitmap(size, size))
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(Color.Red);
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        static int LeftmostLit(Play play)
        {
            // First throws if no column is lit, so this can only be called once something shows.
            return Enumerable.Range(0, play.Buffer.width).First(x => Enumerable.Range(0, play.Buffer.height).Any(y => play.Lit(x, y)));
        }

        [Fact]
        public void RectangleMovesRightAndPeeksUpFromTheBottom()
        {
            string file = Picture(2);
            // Sets up a 10 by 10 Picture effect showing the 2 by 2 image unscaled, with its speed
            // locked at 50 so that movement is steady.
            Play Moving(EffectBaseClass.RectangleMovement movement) => new Play("Picture", 10, 10, e =>
            {
                var p = (EffectPicture)e;
                p.e_Picture_File = file;
                p.e_Scale_Image = false;
                p.e_Movement = movement;
                p.e_Speed.SetLockedValue(50);
            });

            var right = Moving(EffectBaseClass.RectangleMovement.right).Ticks(3);
            int before = LeftmostLit(right);
            // Two more ticks must move the leftmost lit column to the right.
            Assert.True(LeftmostLit(right.Ticks(2)) > before);

            var peek = Moving(EffectBaseClass.RectangleMovement.peekaboo_bottom).Ticks(1);
            // After one tick the picture is still entirely outside the buffer.
            Assert.Equal(0, peek.LitCount());
            peek.Ticks(10);
            // After eleven ticks all four pixels of the 2 by 2 image are in view.
            Assert.Equal(4, peek.LitCount());
            // The image sits in columns 4 and 5 and rows 0 and 1, in the middle of the 10-wide
            // buffer.
            Assert.True(peek.Lit(4, 0) && peek.Lit(5, 1));
        }

        static IEnumerable<Control> All(Control parent)
        {
            // Walks the control tree depth first, listing each control before its descendants.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void SettingsPanelWritesAndReloadsEachKindOfControl()
        {
            var countdown = (EffectCountdown)MainForm.CreateEffect("Countdown");
            countdown.ResetParms();
            var panel = new Panel();
            countdown.AddEffectControls(panel);
            // Loads the current property values into the newly added controls.
            countdown.OnPropertiesUpdated(EventArgs.Empty);
            var table = (TableLayoutPanel)panel.Controls[0];
            // Four labels are expected whose colour is not blue.
            Assert.Equal(4, table.Controls.OfType<Label>().Count(l => l.ForeColor != Color.Blue));

            var number = All(panel).OfType<NumericUpDown>().Single();
            number.Value = 9;
            // Editing the control writes straight through to the property.
            Assert.Equal(9m, countdown.e_Seconds_To_Count);
            countdown.e_Seconds_To_Count = 3;
            // The reverse direction needs an explicit refresh before the control shows 3.
            countdown.OnPropertiesUpdated(EventArgs.Empty);
            Assert.Equal(3m, number.Value);

            var slider = All(panel).OfType<StartStopSlider>().First();
            // Unchecking the box unlocks the slider; moving its last track bar to 90 sets the end
            // of the range while the start stays at 75.
            slider.Controls.OfType<CheckBox>().Single().Checked = false;
            slider.Controls.OfType<TrackBar>().Last().Value = 90;
            Assert.Equal("R75R90", countdown.e_Font_Size.ToString());
            countdown.e_Font_Size.SetLockedValue(20);
            countdown.OnPropertiesUpdated(EventArgs.Empty);
            // Once the range is locked again and the panel refreshed, the slider reads back as the
            // single value 20.
            Assert.Equal("20", slider.ToString());

            var picture = (EffectPicture)MainForm.CreateEffect("Picture");
            picture.ResetParms();
            picture.AddEffectControls(panel);
            picture.OnPropertiesUpdated(EventArgs.Empty);
            // The same panel now holds both effects' controls, so the check box is picked out by
            // its text.
            var scale = All(panel).OfType<CheckBox>().Single(c => c.Text == "Scale Image");
            Assert.True(scale.Checked);
            scale.Checked = false;
            Assert.False(picture.e_Scale_Image);
            var movement = All(panel).OfType<ComboBox>().Single(c => c.Items.Contains("peekaboo_left"));
            // Index 2 is expected to be the right movement.
            movement.SelectedIndex = 2;
            Assert.Equal(EffectBaseClass.RectangleMovement.right, picture.e_Movement);
            picture.e_Movement = EffectBaseClass.RectangleMovement.up;
            picture.OnPropertiesUpdated(EventArgs.Empty);
            // The items are strings, so the selection is compared with the name "up".
            Assert.Equal("up", movement.SelectedItem);
        }
    }
}

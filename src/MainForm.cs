/*
 * The main window: a list of the effects, an enlarged preview of the effect buffer with row 0 at
 * the bottom, the effect's generated settings panel, and a read-only line with the effect name,
 * its settings and its palette in the form the command line takes. A timer renders one frame per
 * tick and starts the effect over after its ticks have run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenriVel.PixelEditor.Effects;

namespace ZenriVel.PixelEditor
{
    /// <summary>
    /// Holds one effect and its buffer at a time; SelectEffect replaces both, and Step, run by the
    /// timer, moves the buffer's tick on, renders and repaints, while PaintPreview reads the
    /// buffer.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Each name is the class name without its Effect prefix.
        /// </summary>
        internal static readonly string[] EffectNames =
        {
            "None", "Butterfly", "ColorWash", "Countdown", "Curtain", "Fire", "Fireworks", "Garland",
            "LinesVertical", "Meteors", "Picture", "Pinwheel", "Snowflakes", "Spirals", "Text", "Twinkle"
        };

        /// <summary>
        /// Every effect chosen runs on a 48 by 32 buffer for 200 ticks before Step starts it over.
        /// </summary>
        const int BufferWidth = 48;
        const int BufferHeight = 32;
        const long EffectTicks = 200;

        /// <summary>
        /// These three always change together in SelectEffect, and Step and PaintPreview read them,
        /// so the constructor selects an effect before it starts the timer.
        /// </summary>
        internal EffectBaseClass effect;
        internal EffectBufferClass buffer;
        internal string effectName;

        ComboBox effectCombo = new ComboBox();
        internal TextBox settingsLine = new TextBox();
        internal Panel settingsPanel = new Panel();
        Panel preview = new Panel();
        Timer timer = new Timer();

        /// <summary>
        /// The type is looked up by its full name, Effect plus the given name, in the assembly that
        /// holds EffectBaseClass. A name with no such class makes GetType return null and
        /// CreateInstance throw, which is why the constructor checks names against EffectNames
        /// first.
        /// </summary>
        internal static EffectBaseClass CreateEffect(string name)
        {
            return (EffectBaseClass)Activator.CreateInstance(typeof(EffectBaseClass).Assembly.GetType("ZenriVel.PixelEditor.Effects.Effect" + name));
        }

        public MainForm(string[] args)
        {
            Text = "Pixel Editor Effects";
            ClientSize = new Size(900, 520);

            effectCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            effectCombo.Items.AddRange(EffectNames);
            effectCombo.Dock = DockStyle.Top;
            settingsLine.ReadOnly = true;
            settingsLine.Dock = DockStyle.Top;
            settingsPanel.AutoScroll = true;
            settingsPanel.Dock = DockStyle.Right;
            settingsPanel.Width = 420;
            preview.Dock = DockStyle.Fill;
            preview.BackColor = Color.DimGray;
            preview.Paint += PaintPreview;
            // DoubleBuffered is protected on Control, so it is set through reflection; the preview
            // then shows each frame's many rectangles at once when it repaints on every tick.
            typeof(Panel).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(preview, true, null);
            // Docked controls are laid out from the last one added: effectCombo takes the top
            // edge, settingsLine the strip below it, settingsPanel the right side, and preview
            // fills what is left.
            Controls.AddRange(new Control[] { preview, settingsPanel, settingsLine, effectCombo });

            // An unknown name shows the list, falls back to None and drops every other argument,
            // so settings meant for another effect are not applied.
            string name = args.Length > 0 ? args[0] : EffectNames[0];
            if (Array.IndexOf(EffectNames, name) < 0)
            {
                MessageBox.Show("Unknown effect " + name + ". The effects are: " + String.Join(", ", EffectNames), Text);
                name = EffectNames[0];
                args = new string[0];
            }
            // Example: "Fire S P" passes palette P here and settings S below, while "Fire S" and
            // "Fire --import X k=v" pass no palette, so the six default colours are used.
            SelectEffect(name, args.Length > 2 && args[1] != "--import" ? args[2] : null);

            if (args.Length > 2 && args[1] == "--import")
            {
                // Only the fourth argument and later are read as KEY=VALUE; one with no '=' or
                // starting with '=' is skipped, and a repeated key keeps its last value.
                var dicParms = new Dictionary<string, string>();
                for (int i = 3; i < args.Length; i++)
                {
                    int eq = args[i].IndexOf('=');
                    if (eq > 0)
                        dicParms[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
                }
                // ImportParms gets the PROGRAM argument and the pairs; OnPropertiesUpdated
                // follows, as it does after String2Parms and in SelectEffect.
                effect.ImportParms(args[2], dicParms);
                effect.OnPropertiesUpdated(EventArgs.Empty);
            }
            else if (args.Length > 1)
            {
                effect.String2Parms(args[1]);
                effect.OnPropertiesUpdated(EventArgs.Empty);
            }

            // The combo is set before its handler is attached, so this selection does not create
            // the effect a second time; the handler also ignores the current name.
            effectCombo.SelectedItem = effectName;
            effectCombo.SelectedIndexChanged += delegate
            {
                if ((string)effectCombo.SelectedItem != effectName)
                    SelectEffect((string)effectCombo.SelectedItem, null);
            };

            // The interval comes from EffectBaseClass and is converted to the int that
            // Timer.Interval takes.
            timer.Interval = (int)EffectBaseClass.TimerMilliseconds;
            timer.Tick += delegate { Step(); };
            timer.Start();
        }

        /// <summary>
        /// Replaces the effect; a null palette gives six active colours.
        /// </summary>
        internal void SelectEffect(string name, string palette)
        {
            // Only the old effect is disposed; its buffer is dropped, because each effect gets a
            // new one below.
            if (effect != null)
                effect.Dispose();

            effectName = name;
            effect = CreateEffect(name);
            buffer = new EffectBufferClass(BufferWidth, BufferHeight);
            if (palette != null)
            {
                buffer.String2Palette(palette);
            }
            else
            {
                buffer.ClearPalette();
                // Each default entry has the same start and end colour.
                foreach (Color c in new[] { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Cyan, Color.Magenta })
                    buffer.AddPaletteEntry(c, c, true);
            }
            // Buffer, then ResetParms, then ResetState is the same order Play uses in the tests.
            effect.buffer = buffer;
            effect.ResetParms();
            effect.ResetState(true);

            settingsPanel.SuspendLayout();
            // Controls.Clear alone does not dispose the removed controls, so each old settings
            // control is disposed first; SuspendLayout keeps the panel from laying out after each
            // new control.
            foreach (Control c in settingsPanel.Controls)
                c.Dispose();
            settingsPanel.Controls.Clear();
            effect.AddEffectControls(settingsPanel);
            settingsPanel.ResumeLayout();
            effect.OnPropertiesUpdated(EventArgs.Empty);

            buffer.StartEffect(0, EffectTicks);
            // AbsoluteTick starts at 0 here, so the first Step renders tick 1.
            buffer.AbsoluteTick = 0;
        }

        /// <summary>
        /// One timer tick: the next frame, or the first one again after the effect's ticks.
        /// </summary>
        internal void Step()
        {
            // Example: after the frame at tick 200, the next call sees 200, resets the state and
            // renders tick 0, so later passes show ticks 0 to 200 and only the first starts at 1.
            if (buffer.AbsoluteTick >= EffectTicks)
            {
                effect.ResetState(true);
                buffer.AbsoluteTick = 0;
            }
            else
            {
                buffer.AbsoluteTick = buffer.AbsoluteTick + 1;
            }
            effect.Render();
            // Name, settings and palette appear in the order the command line reads them, each
            // string in quotes.
            settingsLine.Text = effectName + " \"" + effect.Parms2String() + "\" \"" + buffer.Palette2String() + "\"";
            preview.Invalidate();
        }

        void PaintPreview(object sender, PaintEventArgs e)
        {
            // Each buffer pixel becomes a square of the largest whole size that fits both ways, at
            // least 1. Example: a 480 by 400 area with a 48 by 32 buffer gives min(10, 12) = 10.
            int scale = Math.Max(1, Math.Min(preview.ClientSize.Width / buffer.width, preview.ClientSize.Height / buffer.height));
            for (int x = 0; x < buffer.width; x++)
            {
                for (int y = 0; y < buffer.height; y++)
                {
                    // Alpha is set to 255 so a colour the effect stored with less alpha still
                    // shows at full strength.
                    using (var brush = new SolidBrush(Color.FromArgb(255, buffer.GetPixel(x, y))))
                    {
                        // Row y is drawn at height - 1 - y so row 0 ends up at the bottom; each
                        // square is one pixel smaller than scale, leaving lines of the DimGray
                        // background between squares.
                        e.Graphics.FillRectangle(brush, x * scale, (buffer.height - 1 - y) * scale, scale - 1, scale - 1);
                    }
                }
            }
        }
    }
}

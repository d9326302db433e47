/*
 * Builds an effect by name through MainForm.CreateEffect and runs it without a form: the
 * constructor sets up buffer, palette and settings in MainForm's order, Ticks advances and
 * renders, and the rest read pixels. A test's setup runs after ResetParms, so its changes are made
 * once ResetParms has run.
 */
using System;
using System.Drawing;
using System.Linq;
using ZenriVel.PixelEditor;
using ZenriVel.PixelEditor.Effects;

namespace PixelEditor.Tests
{
    /// <summary>
    /// Plays an effect from the program's own list on a small buffer with a red and blue palette.
    /// </summary>
    class Play
    {
        public EffectBaseClass Effect;
        public EffectBufferClass Buffer;

        public Play(string name, int width = 20, int height = 10, Action<EffectBaseClass> setup = null)
        {
            Effect = MainForm.CreateEffect(name);
            Buffer = new EffectBufferClass(width, height);
            Buffer.ClearPalette();
            Buffer.AddPaletteEntry(Color.Red, Color.Red, true);
            Buffer.AddPaletteEntry(Color.Blue, Color.Blue, true);
            Effect.buffer = Buffer;
            Effect.ResetParms();
            if (setup != null)
                setup(Effect);
            Effect.ResetState(true);
            // The effect runs from tick 0 for 100 ticks; the fitted-to-duration tests rely on this
            // length.
            Buffer.StartEffect(0, 100);
        }

        public Play Ticks(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Unlike MainForm.Step there is no restart, so the tick keeps rising past 100.
                Buffer.AbsoluteTick = Buffer.AbsoluteTick + 1;
                Effect.Render();
            }
            return this;
        }

        public bool Lit(int x, int y)
        {
            Color c = Buffer.GetPixel(x, y);
            // Alpha is not counted; any colour channel above zero makes the pixel lit.
            return c.R + c.G + c.B > 0;
        }

        public int LitInRow(int y)
        {
            return Enumerable.Range(0, Buffer.width).Count(x => Lit(x, y));
        }

        public int LitCount()
        {
            return Enumerable.Range(0, Buffer.height).Sum(y => LitInRow(y));
        }

        public bool Is(int x, int y, Color c)
        {
            // Compared by ToArgb because a named Color does not equal one built from the same ARGB
            // value; alpha must match as well.
            return Buffer.GetPixel(x, y).ToArgb() == c.ToArgb();
        }
    }
}

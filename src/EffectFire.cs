/*
 * Simulates fire as a grid of heat values and turns it into colours each frame. Every frame
 * reseeds the first row with random heat, then fills each later row from the row before it by
 * averaging neighbours and randomly adding or removing a fixed step. Each heat value then picks a
 * colour from a shared 200-entry palette, which can be rotated in hue. The height and hue-shift
 * settings are read at the buffer's current time ratio, so they can change over the effect.
 * Settings round-trip through Parms2String and String2Parms in the same order, and ImportParms
 * converts the other program's slider values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZenriVel.PixelEditor.Effects
{
    sealed class EffectFire : EffectBaseLOR
    {
        private IntRange m_Height = new IntRange(10, 100, "Low", "High");
        private IntRange m_Hue_Shift = new IntRange(0, 360, "0°", "360°");
        /// <summary>
        /// Heat values indexed [x, y]. Row 0 is reseeded every frame and every other row is rebuilt
        /// from it in the same Render call, so the array carries nothing between frames and is kept
        /// only to avoid reallocating.
        /// </summary>
        private int[,] FireBuffer;
        /// <summary>
        /// Shared by all instances and filled once by the static constructor. Heat values index it
        /// directly, so they must stay within 0..Count-1.
        /// </summary>
        static private List<Color> FirePalette;

        public IntRange e_Height { get { return m_Height; } }

        public IntRange e_Hue_Shift { get { return m_Hue_Shift; } }

        public override string Parms2String()
        {
            return e_Height.ToString() + EffectBaseClass.parmsep + e_Hue_Shift.ToString();
        }

        public override void String2Parms(string parmString)
        {
            // Resetting first means fields missing from a short string keep their defaults rather
            // than earlier values.
            ResetParms();
            var parms = parmString.Split(EffectBaseClass.parmsepch);
            if(parms.Length > 0)
                e_Height.FromString(parms[0]);
            if (parms.Length > 1)
                e_Hue_Shift.FromString(parms[1]);
        }

        public override void ImportParms(string programNameVersion, Dictionary<String, String> dicParms)
        {
            if (programNameVersion == ImportXlights3)
            {
                string s;
                if(dicParms.TryGetValue("SLIDER_Fire_Height",out s))
                    e_Height.SetLockedValue(s);
                // The imported hue shift is a 0..100 percentage scaled to degrees with integer
                // arithmetic, e.g. 50 becomes 50 * 360 / 100 = 180.
                if (dicParms.TryGetValue("SLIDER_Fire_HueShift", out s))
                    e_Hue_Shift.SetLockedValue(Convert.ToInt32(s) * 360 / 100);
            }
        }

        public override void ResetParms()
        {
            e_Height.SetLockedValue(50);
            e_Hue_Shift.SetLockedValue(0);
        }

        /// <summary>
        /// Each frame rebuilds all of FireBuffer, so there is no per-effect state to reset.
        /// </summary>
        public override void ResetState(bool newEffect)
        {
            // do nothing
        }

        /// <summary>
        /// Render takes its colours only from FirePalette, never from the buffer's colour list.
        /// </summary>
        public override int MaxColorsUsed
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds 200 colours. The first 100 climb in brightness at hue 0; the next 100 keep full
        /// brightness while the hue steps by about 1/600 of a turn.
        /// </summary>
        static EffectFire()
        {
            FirePalette = new List<Color>();
            int ii;
            HSVValue hsv;

            /* slowest transition for color value 0...100% */
            hsv.hue = 0.0;
            hsv.saturation = 1.0;
            for (ii = 0; ii < 100; ii++)
            {
                hsv.value = (double)ii / 100.0;
                FirePalette.Add(HSV.HSV2Color(hsv));
            }

            /* medium transition for hue 0..60 degrees */
            hsv.value = 1.0;
            for (ii = 0; ii < 100; ii++)
            {
                FirePalette.Add(HSV.HSV2Color(hsv));
                hsv.hue += 0.00166666;
            }
        }
        
        public override void Render()
        {
            int height = buffer.height;
            int width = buffer.width;

            if (height <= 0)
                return;

            // GetUpperBound returns the last index, so a matching array has bounds width - 1 and
            // height - 1; any change in buffer size reallocates.
            if (FireBuffer == null || FireBuffer.GetUpperBound(0) != width - 1 || FireBuffer.GetUpperBound(1) != height - 1)
            {
                FireBuffer = new int[width, height];
                System.Diagnostics.Trace.WriteLine("Allocating new fire buffer of size " + width + " x " + height);
            }

            /* establish energy 0..100% at bottom (energy=0%=no fire, energy=100%=hot) */
            for (int ii = 0; ii < width; ii++)
                FireBuffer[ii, 0] = ((ii % 2) == 0) ? 190 + random.Next(10) : 100 + random.Next(50);

            int x, y;
            int height0 = m_Height.GetValue(buffer.TimeRatio);
            int hue_shift = m_Hue_Shift.GetValue(buffer.TimeRatio);
            double hue_slice = hue_shift / 360.0;
            // Heat lost per row. For a 20-row buffer at height setting 50 it is 25500 / 20 / 50 =
            // 25, so a taller setting or buffer lets flames climb further; once height times the
            // setting exceeds 25500 it becomes 0.
            int ignition = 255 * 100 / height / height0;    /* lower value more incandescent */

            for (y = 1; y < height; y++)    /* for all rows after the bottom row... */
            {
                for (x = 0; x < width; x++)    /* for all columns in this row... */
                {
                    /* first scan the various areas around the current position for the
                     * hottest-burning areas since they should have the most influence on
                     * any new flame
                     * if off edge of display, then value=-1
                     */
                    int x_left = (x > 0) ? FireBuffer[x - 1, y - 1] : -1;
                    int x_right = ((x + 1) < width) ? FireBuffer[x + 1, y - 1] : -1;
                    int x_below = FireBuffer[x, y - 1];
                    int x_current = FireBuffer[x, y - 1];
                    // Edge columns average over the neighbours that exist. Heat values are never
                    // negative, so -1 reliably marks a missing side.
                    int avg_cnt = 0;
                    int avg_sum = 0;
                    if (x_left >= 0)
                    {
                        avg_sum += x_left;
                        avg_cnt++;
                    }
                    if (x_right >= 0)
                    {
                        avg_sum += x_right;
                        avg_cnt++;
                    }
                    if (x_below >= 0)
                    {
                        avg_sum += x_below;
                        avg_cnt++;
                    }
                    if (x_current >= 0)
                    {
                        avg_sum += x_current;
                        avg_cnt++;
                    }
                    int avg = (avg_cnt > 0) ? avg_sum / avg_cnt : 0;
                    // A cell with zero heat stays dark. Otherwise a 20% chance adds the ignition
                    // step and an 80% chance subtracts it, then the result is clamped into the
                    // palette's index range.
                    if (avg > 0)
                    {
                        avg += (random.Next(100) < 20) ? ignition : -ignition;
                        if (avg < 0)
                            avg = 0;
                        if (avg >= FirePalette.Count)
                            avg = FirePalette.Count - 1;
                    }
                    FireBuffer[x, y] = avg;
                }
            }
            for (y = 0; y < height; y++)    /* for all rows... */
            {
                for (x = 0; x < width; x++)    /* for all columns in this row... */
                {
                    // Row 0 values reach at most 199, the last palette index, and later rows are
                    // clamped, so every value is a valid index.
                    Color color = FirePalette[FireBuffer[x, y]];
                    // A zero shift skips the HSV round trip.
                    if (hue_shift > 0)
                    {
                        var hsv = HSV.Color2HSV(color);
                        // Hue is a fraction of a turn, so a 90-degree shift adds 0.25, and a sum
                        // at or past 1.0 wraps once.
                        hsv.hue += hue_slice;
                        if (hsv.hue >= 1.0)
                            hsv.hue -= 1.0;
                        color = HSV.HSV2Color(hsv);
                    }
                    buffer.SetColor(x, y, color);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // With the array gone, the null check in Render allocates a new one if the effect
                // renders again.
                FireBuffer = null;
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Animates a per-pixel pattern whose formula depends on the style, driven by a phase counter that
 * grows by the speed value on each frame. Settings are saved as separator-joined text in a fixed
 * order: style, chunks, skip, direction, hue shift, speed, colours. String2Parms reads that text
 * back by position after ResetParms has set the defaults, so any trailing fields that are missing
 * keep their default values. ImportParms maps named choice and slider values onto the same fields.
 * Render reads each range at the buffer's time ratio and gives each pixel a hue or a palette
 * blend, or leaves it cleared.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectButterfly : EffectBaseLOR
    {
        /// <summary>
        /// Range 0 to 50. Render adds the value at the current time ratio to state on every frame,
        /// so a higher speed moves the phase faster.
        /// </summary>
        private IntRange m_Speed = new IntRange(0, 50, "Slow", "Fast");


        /// <summary>
        /// Phase counter shared by all styles. Only Render changes it, and only ResetState(true)
        /// sets it back to zero.
        /// </summary>
        private int state;
        public EffectButterfly() { }

        public ButterflyStyle e_Style { get; set; }
        /// <summary>
        /// Chunks and skip work together in Render. When chunks is above 1, a pixel is left
        /// unpainted if (int)(result * chunks) is divisible by skip. For example, with chunks 4 and
        /// skip 2, a result of 0.6 gives 2 and is skipped, while 0.3 gives 1 and is painted.
        /// </summary>
        IntRange m_Chunks = new IntRange(1, 10, "1", "10");
        IntRange m_Skip = new IntRange(2, 10, "2", "10");

        public enum ButterflyColors : int
        {
            rainbow,
            palette
        }


        public enum ButterflyDirection : int
        {
            normal,
            reverse
        }

        /// <summary>
        /// Degrees. Render divides the value by 360 and adds that fraction to each pixel's result,
        /// so 90° adds 0.25.
        /// </summary>
        IntRange m_Hue_Shift = new IntRange(0, 360, "0°", "360°");


        public enum ButterflyStyle : int
        {
            linear,
            radial,
            blocks,
            corner
        }





        /// <summary>
        /// Rainbow makes Render call SetHue. Palette makes Render call SetColorBlend
        /// instead.
        /// </summary>
        public ButterflyColors e_Colors { get; set; }
        public IntRange e_Chunks
        {
            get { return this.m_Chunks; }
        }



        public IntRange e_Skip
        {
            get { return this.m_Skip; }
        }
        public ButterflyDirection e_Direction { get; set; }
        public IntRange e_Hue_Shift
        {
            get { return this.m_Hue_Shift; }
        }
        public IntRange e_Speed
        {
            get { return this.m_Speed; }
        }

        /// <summary>
        /// The field order here must match the substring indexes that String2Parms reads.
        /// </summary>
        public override string Parms2String()
        {
            return e_Style.ToString() + parmsep
                + e_Chunks.ToString() + parmsep
                + e_Skip.ToString() + parmsep
                + e_Direction.ToString() + parmsep
                + e_Hue_Shift.ToString() + parmsep
                + e_Speed.ToString() + parmsep
                + e_Colors.ToString();
        }
        public override void String2Parms(string parmString)
        {
            // Defaults come first, so a short string only overrides the fields it contains.
            ResetParms();
            string[] substrings = parmString.Split(parmsepch);
            if (substrings.Length > 0)
            {
                ButterflyStyle parmStyle;
                // If the name does not parse, TryParse sets the out value to the enum default, so
                // the style becomes linear rather than keeping the value that ResetParms set.
                Enum.TryParse<ButterflyStyle>(substrings[0], out parmStyle);
                e_Style = parmStyle;
            }
            if (substrings.Length > 1)
            {
                e_Chunks.FromString(substrings[1]);
            }
            if (substrings.Length > 2)
            {
                e_Skip.FromString(substrings[2]);
            }
            if (substrings.Length > 3)
            {
                ButterflyDirection parmDir;
                Enum.TryParse<ButterflyDirection>(substrings[3], out parmDir);
                e_Direction = parmDir;
            }
            if (substrings.Length > 4)
            {
                e_Hue_Shift.FromString(substrings[4]);
            }
            if (substrings.Length > 5)
            {
                e_Speed.FromString(substrings[5]);
            }
            if (substrings.Length > 6)
            {
                ButterflyColors parmHue;
                Enum.TryParse<ButterflyColors>(substrings[6], out parmHue);
                e_Colors = parmHue;
            }
        }
        /// <summary>
        /// Does anything only for the ImportXlights3 program tag. Any key that is absent leaves its
        /// field unchanged, and this method does not reset the fields first.
        /// </summary>
        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            if (programNameVersion == EffectBaseClass.ImportXlights3)
            {
                string parmValue;
                if (dicParms.TryGetValue("CHOICE_Butterfly_Colors", out parmValue))
                {
                    if (parmValue == "Palette")
                    {
                        e_Colors = ButterflyColors.palette;
                    }
                    else
                    {
                        e_Colors = ButterflyColors.rainbow;
                    }
                }
                if (dicParms.TryGetValue("CHOICE_Butterfly_Direction", out parmValue))
                {
                    if (parmValue == "Reverse")
                    {
                        e_Direction = ButterflyDirection.reverse;
                    }
                    else
                    {
                        e_Direction = ButterflyDirection.normal;
                    }
                }
                if (dicParms.TryGetValue("SLIDER_Butterfly_Style", out parmValue))
                {

                    // Only the slider values "2", "3" and "5" pick radial, blocks and corner.
                    // Every other value, including "1" and "4", falls back to linear.
                    switch (parmValue)
                    {
                        case "2":
                            e_Style = ButterflyStyle.radial;
                            break;
                        case "3":
                            e_Style = ButterflyStyle.blocks;
                            break;
                        case "5":
                            e_Style = ButterflyStyle.corner;
                            break;
                        default:
                            e_Style = ButterflyStyle.linear;
                            break;
                    }
                }
                if (dicParms.TryGetValue("SLIDER_Butterfly_Chunks", out parmValue))
                {
                    e_Chunks.SetLockedValue(parmValue);
                }
                if (dicParms.TryGetValue("SLIDER_Butterfly_Skip", out parmValue))
                {
                    e_Skip.SetLockedValue(parmValue);
                }
                if (dicParms.TryGetValue("SLIDER_Speed", out parmValue))
                {
                    // Rescales the imported slider with integer arithmetic: "10" becomes 50 / 2 =
                    // 25, and "3" becomes 15 / 2 = 7.
                    e_Speed.SetLockedValue((Convert.ToInt32(parmValue) * 5) / 2);
                }
            }
        }
        public override void ResetParms()
        {
            e_Style = ButterflyStyle.linear;
            e_Colors = ButterflyColors.rainbow;
            e_Chunks.SetLockedValue(1);
            e_Skip.SetLockedValue(2);
            e_Direction = ButterflyDirection.normal;
            e_Speed.SetLockedValue(25);
            e_Hue_Shift.SetLockedValue(0);
        }
        /// <summary>
        /// A continuing effect keeps its phase so the animation does not jump back to the start.
        /// </summary>
        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                state = 0;
            }
        }
        public override void Render()
        {
            double distance, dmax, offset;
            double result = 0.0;
            const double two_pi = 2 * Math.PI;
            int hueOffset = e_Hue_Shift.GetValue(buffer.TimeRatio);
            int chunks = e_Chunks.GetValue(buffer.TimeRatio);
            int skip = e_Skip.GetValue(buffer.TimeRatio);
            // A shift of 180° gives 0.5, which is added to each result before it is coloured.
            double dHueOffset = hueOffset / 360.0;
            int height = buffer.height;
            int width = buffer.width;
            // An empty buffer returns before state is advanced, so the phase does not move on
            // frames where nothing is drawn.
            if (height == 0 || width == 0)
            {
                return;
            }
            // State advances before the pattern is computed, so the first frame already uses state
            // equal to the speed value.
            state += e_Speed.GetValue(buffer.TimeRatio);
            int TimePass = height * 2;
            // i cycles from 0 to 2*height - 1. For example, with height 20 and state 500: 20*500 /
            // 50 / 10 = 20, and 20 % 40 = 20.
            int i = (height * state / 50 / 10) % TimePass;
            // Phase in radians for the linear and corner styles, equal to state / 500. Reverse
            // direction negates it so the waves travel the other way.
            double td = state / 50.0 / 10.0;
            if (e_Direction == ButterflyDirection.reverse)
            {
                td = -td;
            }
            // Pixels skipped by the chunk test keep the cleared value.
            buffer.Clear();
            switch (e_Style)
            {
                default:
                    break;
                case ButterflyStyle.linear:
                    {
                        // Spreads one full sine period over x + y running from 0 to height +
                        // width.
                        double TF = two_pi / (height + width);
                        for (int x = 0; x < width; x++)
                        {
                            for (int y = 0; y < height; y++)
                            {
                                double arg1 = x * x;
                                double arg2 = y * y;
                                // Because |x² - y²| never exceeds x² + y², the result stays
                                // between 0 and 1. For example, at x = 3 and y = 1 it is 8/10
                                // times |sin(...)|.
                                distance = Math.Abs((arg1 - arg2) * Math.Sin(td + ((x + y) * TF)));
                                dmax = arg1 + arg2;
                                // At the origin pixel dmax is 0, so the result is forced to 0
                                // instead of dividing by zero.
                                result = dmax > 0 ? distance / dmax : 0;
                                if (!(chunks > 1 && (int)(result * chunks) % skip == 0))
                                {
                                    // Rainbow mode maps the result to a hue. Palette mode calls
                                    // SetColorBlend and passes true only when a hue shift has been
                                    // added to the result.
                                    if (e_Colors == ButterflyColors.rainbow)
                                    {
                                        buffer.SetHue(x, y, result + dHueOffset);
                                    }
                                    else if (hueOffset == 0)
                                    {
                                        buffer.SetColorBlend(x, y, result, false);
                                    }
                                    else
                                    {
                                        buffer.SetColorBlend(x, y, result + dHueOffset, true);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case ButterflyStyle.radial:
                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // A triangle wave. The offset rises from 1 to height while i goes up
                            // to height - 1, then falls from height back to 1, so the rings grow
                            // and then shrink.
                            offset = (i < TimePass / 2) ? i + 1 : TimePass - i;
                            double arg = (x - (width / 2.0)) / offset;
                            double arg2 = (y - (height / 2.0)) / offset;
                            // Distance of the pixel from the centre, scaled by the offset. Unlike
                            // in the linear style, this result can go above 1.
                            result = Math.Sqrt((arg * arg) + (arg2 * arg2));
                            if (!(chunks > 1 && (int)(result * chunks) % skip == 0))
                            {
                                if (e_Colors == ButterflyColors.rainbow)
                                {
                                    buffer.SetHue(x, y, result + dHueOffset);
                                }
                                else if (hueOffset == 0)
                                {
                                    buffer.SetColorBlend(x, y, result, false);
                                }
                                else
                                {
                                    buffer.SetColorBlend(x, y, result + dHueOffset, true);
                                }
                            }
                        }
                    }
                    break;
                case ButterflyStyle.blocks:
                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            offset = (i < TimePass / 2) ? i + 1 : TimePass - i;
                            // Scales the offset to a tenth and adds height/60, so it never reaches
                            // zero. For example, with height 60 and i = 0 the offset is 0.1 + 1 =
                            // 1.1.
                            offset = offset * 0.1 + (height / 60.0);
                            double arg = (x - (width / 2.0)) / offset;
                            double arg2 = (y - (height / 2.0)) / offset;
                            // The sine times cosine product gives a grid of cells with values
                            // between -1 and 1.
                            result = Math.Sin(arg) * Math.Cos(arg2);
                            if (!(chunks > 1 && (int)(result * chunks) % skip == 0))
                            {
                                if (e_Colors == ButterflyColors.rainbow)
                                {
                                    buffer.SetHue(x, y, result + dHueOffset);
                                }
                                else if (hueOffset == 0)
                                {
                                    buffer.SetColorBlend(x, y, result, false);
                                }
                                else
                                {
                                    buffer.SetColorBlend(x, y, result + dHueOffset, true);
                                }
                            }
                        }
                    }
                    break;
                case ButterflyStyle.corner:
                    {
                        // Uses width × height instead of the sum, so for larger grids the phase
                        // changes more slowly across the grid. On a 10×10 grid this divides 2π by
                        // 100 instead of 20.
                        double TF = two_pi / (height * width);
                        for (int x = 0; x < width; x++)
                        {
                            for (int y = 0; y < height; y++)
                            {
                                // Same distance formula as the linear style, but here x² - y² is
                                // computed in integers before it is multiplied by the sine.
                                distance = Math.Abs(((x * x) - (y * y)) * Math.Sin(td + ((x + y) * TF)));
                                dmax = x * x + y * y;
                                result = dmax > 0 ? distance / dmax : 0;
                                if (!(chunks > 1 && (int)(result * chunks) % skip == 0))
                                {
                                    if (e_Colors == ButterflyColors.rainbow)
                                    {
                                        buffer.SetHue(x, y, result + dHueOffset);
                                    }
                                    else if (hueOffset == 0)
                                    {
                                        buffer.SetColorBlend(x, y, result, false);
                                    }
                                    else
                                    {
                                        buffer.SetColorBlend(x, y, result + dHueOffset, true);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
        }
    }
}

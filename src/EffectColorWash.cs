/*
 * Fills the buffer with the first palette colour and scales its brightness per pixel by a
 * horizontal fade and a vertical fade, which are chosen separately and multiplied together.
 * Settings are saved and loaded as the two fade names, and import can only switch each fade to
 * center_on.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectColorWash : EffectBaseLOR
    {
        public EffectColorWash() { }

        public ColorWashHorizontal e_Horizontal_Fade { get; set; }

        /// <summary>
        /// Each mode except full multiplies the brightness by a factor that depends on the column.
        /// </summary>
        public enum ColorWashHorizontal : int
        {
            full,
            left_to_right,
            center_on,
            center_off,
            right_to_left
        }

        public ColorWashVertical e_Vertical_Fade { get; set; }

        public enum ColorWashVertical : int
        {
            full,
            top_to_bottom,
            center_on,
            center_off,
            bottom_to_top
        }

        /// <summary>
        /// Field order must match the substring indexes used by String2Parms.
        /// </summary>
        public override string Parms2String()
        {
            return e_Horizontal_Fade.ToString() + parmsep
                + e_Vertical_Fade.ToString();
        }
        public override void String2Parms(string parmString)
        {
            ResetParms();
            string[] substrings = parmString.Split(parmsepch);
            if (substrings.Length > 0)
            {
                ColorWashHorizontal parmHorz;
                // If the name does not parse, the fade becomes full, because full is the enum
                // default.
                Enum.TryParse<ColorWashHorizontal>(substrings[0], out parmHorz);
                e_Horizontal_Fade = parmHorz;
            }
            if (substrings.Length > 1)
            {
                ColorWashVertical parmVert;
                Enum.TryParse<ColorWashVertical>(substrings[1], out parmVert);
                e_Vertical_Fade = parmVert;
            }
        }
        /// <summary>
        /// Acts only for the ImportXlights3 tag. A checkbox that is "0" or missing leaves its fade
        /// as it was, and a nonzero checkbox selects center_on.
        /// </summary>
        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            if (programNameVersion == EffectBaseClass.ImportXlights3)
            {
                string parmValue;
                if (dicParms.TryGetValue("CHECKBOX_ColorWash_HFade", out parmValue))
                {
                    if (parmValue != "0")
                    {
                        e_Horizontal_Fade = ColorWashHorizontal.center_on;
                    }
                }
                if (dicParms.TryGetValue("CHECKBOX_ColorWash_VFade", out parmValue))
                {
                    if (parmValue != "0")
                    {
                        e_Vertical_Fade = ColorWashVertical.center_on;
                    }
                }
            }
        }
        public override void ResetParms()
        {
            e_Horizontal_Fade = ColorWashHorizontal.full;
            e_Vertical_Fade = ColorWashVertical.full;
        }
        public override void ResetState(bool newEffect) { }

        /// <summary>
        /// Matches Render, which reads only palette entry 0.
        /// </summary>
        public override int MaxColorsUsed
        {
            get { return (1); }
        }
        public override void Render()
        {
            int numRows = buffer.height;
            int numCols = buffer.width;
            HSVValue hsvColor = buffer.GetHSV(0);
            // Centre of the row and column ranges: 5 rows give a yCenter of 2.0, and 4 rows give
            // 1.5. A single row has centre 0 and is its own centre, so the fades below divide by
            // at least 0.5, the centre of two rows.
            double yCenter = (numRows - 1) / 2.0;
            double xCenter = (numCols - 1) / 2.0;

            for (int x = 0; x < numCols; x++)
            {
                for (int y = 0; y < numRows; y++)
                {
                    HSVValue temp = hsvColor;

                    switch (e_Horizontal_Fade)
                    {
                        case ColorWashHorizontal.left_to_right:
                            // Goes from full brightness at column 0 down to 1/numCols at the last
                            // column. With 4 columns the factors are 1, 0.75, 0.5 and 0.25.
                            temp.value *= 1.0 - (double)x / (double)numCols;
                            break;
                        case ColorWashHorizontal.center_on:
                            // Gives 1 at the centre and 0 at the outer columns. With 5 columns
                            // (xCenter 2), x = 0, 1, 2 give 0, 0.5, 1.
                            temp.value *= 1.0 - Math.Abs(xCenter - x) / Math.Max(xCenter, 0.5);
                            break;
                        case ColorWashHorizontal.center_off:
                            // The inverse of center_on: dark at the centre and full at the outer
                            // columns.
                            temp.value *= Math.Abs(xCenter - x) / Math.Max(xCenter, 0.5);
                            break;
                        case ColorWashHorizontal.right_to_left:
                            // Starts at 0 at column 0 and rises to (numCols-1)/numCols at the last
                            // column.
                            temp.value *= (double)x / (double)numCols;
                            break;
                    }
                    switch (e_Vertical_Fade)
                    {
                        case ColorWashVertical.top_to_bottom:
                            // Starts at 0 at row 0 and rises towards 1. bottom_to_top below uses
                            // the mirror of this factor.
                            temp.value *= (double)y / (double)numRows;
                            break;
                        case ColorWashVertical.center_on:
                            temp.value *= 1.0 - Math.Abs(yCenter - y) / Math.Max(yCenter, 0.5);
                            break;
                        case ColorWashVertical.center_off:
                            temp.value *= Math.Abs(yCenter - y) / Math.Max(yCenter, 0.5);
                            break;
                        case ColorWashVertical.bottom_to_top:
                            temp.value *= 1.0 - (double)y / (double)numRows;
                            break;
                    }
                    buffer.SetHSV(x, y, temp);
                }
            }
        }
    }
}

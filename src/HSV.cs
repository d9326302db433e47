/*
 * Converts between HSVValue, whose hue, saturation and value are fractions from 0 to 1, and
 * System.Drawing.Color. Effects use it to change a palette colour's brightness while keeping its
 * hue.
 */
using System;
using System.Drawing;

namespace ZenriVel.PixelEditor.Effects
{
    public static class HSV
    {
        public static Color HSV2Color(HSVValue hsv)
        {
            double R, G, B;
            // Zero saturation is a grey whose level is the value alone, so hue is ignored.
            if (hsv.saturation == 0)
            {
                R = hsv.value;
                G = hsv.value;
                B = hsv.value;
            }
            else
            {
                double H = hsv.hue * 6;
                int I = (int)H;
                double F = H - I;

                double M = hsv.value * (1 - hsv.saturation);
                double N = hsv.value * (1 - (hsv.saturation * F));
                double K = hsv.value * (1 - (hsv.saturation * (1 - F)));

                // The modulo maps hue 1.0, which gives sector 6, back to sector 0 (red).
                switch (I % 6)
                {
                    case 0:
                        R = hsv.value;
                        G = K;
                        B = M;
                        break;
                    case 1:
                        R = N;
                        G = hsv.value;
                        B = M;
                        break;
                    case 2:
                        R = M;
                        G = hsv.value;
                        B = K;
                        break;
                    case 3:
                        R = M;
                        G = N;
                        B = hsv.value;
                        break;
                    case 4:
                        R = K;
                        G = M;
                        B = hsv.value;
                        break;
                    default:
                        R = hsv.value;
                        G = M;
                        B = N;
                        break;
                }

            }
            return Color.FromArgb((Byte)(R * 255), (Byte)(G * 255), (Byte)(B * 255));
        }

        public static HSVValue Color2HSV(Color color)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            return new HSVValue
                   {
                       hue = color.GetHue() / 360d,
                       saturation = (max == 0) ? 0 : 1.0D - (1.0D * min / max),
                       value = max / 255d
                   };
        }
    }
}

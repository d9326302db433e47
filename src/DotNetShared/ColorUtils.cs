/*
 * A start and end colour, and the linear blend between two colours that palettes and effects use.
 */
using System;
using System.Drawing;

namespace ZenriVel.DotNetShared
{
    public class ColorPair
    {
        public Color startColor;
        public Color endColor;

        public ColorPair(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }
    }

    public static class ColorUtils
    {
        /// <summary>
        /// Ratio 0 gives the first colour and ratio 1 the second; each channel is blended on its own.
        /// </summary>
        public static Color Get2ColorBlend(Color color1, Color color2, double ratio)
        {
            return Color.FromArgb(Blend(color1.A, color2.A, ratio),
                Blend(color1.R, color2.R, ratio),
                Blend(color1.G, color2.G, ratio),
                Blend(color1.B, color2.B, ratio));
        }

        public static Color Get2ColorBlend(ColorPair colors, double ratio)
        {
            return Get2ColorBlend(colors.startColor, colors.endColor, ratio);
        }

        private static int Blend(int value1, int value2, double ratio)
        {
            return Math.Max(0, Math.Min(255, (int)Math.Round(value1 + (value2 - value1) * ratio)));
        }
    }
}

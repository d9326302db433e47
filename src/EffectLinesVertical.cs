/*
 * Draws full-height vertical lines every spacing columns, each line taking the next palette
 * colour, and shifts the pattern each frame by a fractional amount kept in state. state grows by
 * speed divided by the speed maximum per frame, so speed 50 moves one column per frame and the
 * default 12 moves 0.24.
 */
using System;
using System.Drawing;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectLinesVertical : EffectBaseLOR
    {
        private IntRange m_Spacing = new IntRange(1, 20, "Small", "Large");
        private IntRange m_Speed = new IntRange(0, 50, "Slow", "Fast");
        /// <summary>
        /// Fractional scroll position; only its integer part selects columns and colours.
        /// </summary>
        private double state = 0.0;

        public enum VerticalLineDirection { Left_to_Right, Right_to_Left };
        public VerticalLineDirection e_Direction { get; set; }

        public IntRange e_Spacing { get { return m_Spacing; } }

        public IntRange e_Speed { get { return m_Speed; } }

        public override string Parms2String()
        {
            return e_Direction.ToString() + parmsep
                + e_Spacing.ToString() + parmsep
                + e_Speed.ToString();
        }

        public override void String2Parms(string parmString)
        {
            ResetParms();
            string[] values = parmString.Split(parmsepch);
            if (values.Length > 0)
            {
                VerticalLineDirection vld;
                // An unparsable name leaves vld at Left_to_Right, the enum's zero value.
                Enum.TryParse(values[0], out vld);
                e_Direction = vld;
            }
            if (values.Length > 1)
            {
                e_Spacing.FromString(values[1]);
            }
            if (values.Length > 2)
            {
                e_Speed.FromString(values[2]);
            }
        }

        public override void ResetParms()
        {
            e_Direction = VerticalLineDirection.Left_to_Right;
            e_Spacing.SetLockedValue(4);
            e_Speed.SetLockedValue(12);
        }

        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                state = 0.0;
            }
        }

        public override void Render()
        {
            int height = buffer.height;
            int width = buffer.width;
            if (height == 0 || width == 0)
            {
                return;
            }
            
            buffer.Clear();

            int midVertSpacing = e_Spacing.GetValue(buffer.TimeRatio);
            int maxColorIndex = buffer.ColorCount;
            int iState = (int)state;
            // First line's column within one spacing; colorIndex starts at a palette position that
            // shifts by one colour each time the lines move a full spacing.
            int xTemp = iState % midVertSpacing;
            // Example with spacing 4, three colours and state 9: xTemp is 1 and colorIndex is 3 -
            // (2 % 3) - 1 = 0, so lines at columns 1, 5, 9 get colours 0, 1, 2.
            int colorIndex = maxColorIndex - ((iState / midVertSpacing) % maxColorIndex) - 1;

            while (xTemp < width)
            {
                int xPos = e_Direction == VerticalLineDirection.Left_to_Right
                    ? xTemp
                    : (width - xTemp - 1);
                DrawVerticalLine(xPos, 0, height, buffer.GetColor(colorIndex));
                colorIndex = (colorIndex + 1) % maxColorIndex;
                xTemp += midVertSpacing;
            }
            // Speed 12 with maximum 50 adds 0.24 per frame.
            state += e_Speed.GetValue(buffer.TimeRatio) / (double)e_Speed.Maximum;
        }

        private void DrawVerticalLine(int x, int y0, int y1, Color color)
        {
            for (int y = y0; y < y1; ++y)
            {
                buffer.SetColor(x, y, color);
            }
        }
    }
}

/*
 * A colour as hue, saturation and value, each a fraction from 0 to 1; HSV converts it to and from
 * System.Drawing.Color.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public struct HSVValue
    {
        public double hue;
        public double saturation;
        public double value;
    }
}

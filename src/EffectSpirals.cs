/*
 * Draws diagonal colour bands that wrap around the buffer horizontally and scroll sideways. The
 * state field adds up horizontal motion across frames and is only zeroed by ResetState for a new
 * effect. Render splits the width into one band per palette colour times the repeat setting. Each
 * band is drawn column by column across its thickness and row by row down the height. Rotation
 * sets how far a band leans per row, thickness can pulse with a sine wave, and each pixel is
 * coloured by palette, blend or 3D shading. The settings methods save, load, reset and import the
 * ranges and enums in a fixed order.
 */
namespace ZenriVel.PixelEditor.Effects
{
    using System.Collections.Generic;
    using System.Drawing;
    using System;

    /// <summary>
    /// Holds the spiral settings; Render reads each range through GetValue for the current
    /// TimeRatio.
    /// </summary>
    internal sealed class EffectSpirals : EffectBaseLOR
    {
        #region Parameters

        // min, max, min label, max label

        private IntRange m_Palette_Repeat = new IntRange(1, 5, "1", "5");
        /// <summary>
        /// Render draws ColorCount × this value bands across the width.
        /// </summary>
        public IntRange e_Palette_Repeat { get { return m_Palette_Repeat; } }

        /// <summary>
        /// left_to_right adds the scroll offset and right_to_left subtracts it.
        /// </summary>
        public enum SpiralDirection { left_to_right, right_to_left };
        public SpiralDirection e_Direction { get; set; }

        /// <summary>
        /// Render uses tan(value / 80) as the lean in pixels per row: 20 gives about 0.26, 100
        /// about 3.0, and 0 gives upright bands.
        /// </summary>
        private IntRange m_Rotation = new IntRange(-100, 100, "Left", "Right");
        public IntRange e_Rotation { get { return m_Rotation; } }

        /// <summary>
        /// A percentage of the gap between bands.
        /// </summary>
        private IntRange m_Thickness = new IntRange(0, 100, "Thin", "Fat");
        public IntRange e_Thickness { get { return m_Thickness; } }

        /// <summary>
        /// A non-zero value makes the thickness pulse with a sine period of 2π × (17 - value)
        /// ticks, from about 100 ticks at 1 to about 13 at 15.
        /// </summary>
        private IntRange m_Thickness_Change = new IntRange(0, 15, "None", "Max");
        public IntRange e_Thickness_Change { get { return m_Thickness_Change; } }

        private IntRange m_Speed = new IntRange(0, 50, "Slow", "Fast");
        public IntRange e_Speed { get { return m_Speed; } }

        public enum Spiral_3D { none, trail_left, trail_right }
        public Spiral_3D e_Show_3D { get; set; }

        public Boolean e_Blend { get; set; }

        #endregion

        // there's one bit of state for this effect
        private double state;

        // convert parameters to string

        public override string Parms2String()
        {
            // String2Parms depends on this exact order, with blend before the 3D mode and speed
            // last.
            return
                e_Palette_Repeat.ToString() + parmsep +
                e_Direction.ToString() + parmsep +
                e_Rotation.ToString() + parmsep +
                e_Thickness.ToString() + parmsep +
                e_Thickness_Change.ToString() + parmsep +
                e_Blend.ToString() + parmsep +
                e_Show_3D.ToString() + parmsep +
                e_Speed.ToString();
        }


        // convert string to user interface settings

        public override void String2Parms(string parmString)
        {
            // Resetting first leaves any missing trailing pieces at their defaults.
            ResetParms();

            String[] pieces = parmString.Split(parmsepch);

            if (pieces.Length >= 1)
                e_Palette_Repeat.FromString(pieces[0]);

            if (pieces.Length >= 2)
            {
                SpiralDirection useMode;
                // If parsing fails, the out value is the enum default, left_to_right.
                Enum.TryParse(pieces[1], out useMode);
                e_Direction = useMode;
            }

            if (pieces.Length >= 3)
                e_Rotation.FromString(pieces[2]);

            if (pieces.Length >= 4)
                e_Thickness.FromString(pieces[3]);

            if (pieces.Length >= 5)
                e_Thickness_Change.FromString(pieces[4]);

            if (pieces.Length >= 6)
                e_Blend = Convert.ToBoolean(pieces[5]);

            if (pieces.Length >= 7)
            {
                // ToLower lets the "True"/"False" text of a stored Boolean match, so strings that
                // saved 3D as a Boolean still load.
                switch (pieces[6].ToLower())
                {
                    case "false": e_Show_3D = Spiral_3D.none; break; // compatibility
                    case "true": e_Show_3D = Spiral_3D.trail_left; break; // compatibility
                    default:
                        Spiral_3D use3DMode;
                        // Any other text that fails to parse gives none, the enum default.
                        Enum.TryParse(pieces[6], out use3DMode);
                        e_Show_3D = use3DMode;
                        break;
                }
            }

            if (pieces.Length >= 8)
                e_Speed.FromString(pieces[7]);
        }


        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            if (programNameVersion == ImportXlights3)
            {
                String val;

                if (dicParms.TryGetValue("SLIDER_Spirals_Count", out val))
                    e_Palette_Repeat.SetLockedValue(val);


                if (dicParms.TryGetValue("SLIDER_Speed", out val))
                    e_Speed.SetLockedValue(Convert.ToInt32(val) * 5 / 2);


                if (dicParms.TryGetValue("SLIDER_Spirals_Direction", out val))
                {
                    // This block runs after the speed import, so "0" overrides any imported speed
                    // with 0. Other values leave the direction as it was.
                    switch (val)
                    {
                        case "-1":
                            e_Direction = SpiralDirection.right_to_left;
                            break;

                        case "0":
                            e_Speed.SetLockedValue(0);
                            break;

                        case "1":
                            e_Direction = SpiralDirection.left_to_right;
                            break;
                    }
                }


                if (dicParms.TryGetValue("SLIDER_Spirals_Rotation", out val))
                    e_Rotation.SetLockedValue(val);


                if (dicParms.TryGetValue("SLIDER_Spirals_Thickness", out val))
                    e_Thickness.SetLockedValue(val);


                if (dicParms.TryGetValue("CHECKBOX_Spirals_Blend", out val))
                    e_Blend = val != "0";      // no zero detected on Checkbox in xLights 3.4.8


                if (dicParms.TryGetValue("CHECKBOX_Spirals_3D", out val))
                    e_Show_3D = val == "0" ? Spiral_3D.none : Spiral_3D.trail_left;


                bool isGrow = false;
                bool isShrink = false;

                if (dicParms.TryGetValue("CHECKBOX_Spirals_Grow", out val))
                    isGrow = val != "0";      // no zero detected on Checkbox in xLights 3.4.8

                if (dicParms.TryGetValue("CHECKBOX_Spirals_Shrink", out val))
                    isShrink = val != "0";      // no zero detected on Checkbox in xLights 3.4.8

                // Only when both grow and shrink are set does the thickness change go to 15;
                // otherwise the import leaves it as it was.
                if (isGrow && isShrink)
                    e_Thickness_Change.SetLockedValue(15);  // full blink
            }
        }


        public override void ResetParms()
        {
            e_Palette_Repeat.SetLockedValue(1);
            e_Direction = SpiralDirection.left_to_right;
            e_Rotation.SetLockedValue(20);
            e_Thickness.SetLockedValue(50);
            e_Thickness_Change.SetLockedValue(0);
            e_Blend = false;
            e_Show_3D = Spiral_3D.none;
            e_Speed.SetLockedValue(12);
        }

        /// <summary>
        /// The state is kept between frames of a running effect and zeroed only for a new one.
        /// </summary>
        public override void ResetState(Boolean newEffect)
        {
            // when an effect is rendering, it's part of a sequence, and we want to
            // avoid resetting the state to zero, making the spirals appear to jump around.
            if (newEffect)
                state = 0;
        }

        /// <summary>
        /// Draw the spirals
        /// </summary>
        public override void Render()
        {

            // Each frame, state grows by w × speed / 50 and the offset is state / 10 after
            // truncating state. For example, w = 50 and speed 12 add 12 a frame and move the bands
            // about 1.2 pixels. With three colours and repeat 1, the gap is 50 / 3 = 16 and
            // thickness 50 gives 16 × 50 / 100 + 1 = 9 pixels.
            int h = buffer.height;
            int w = buffer.width;

            // update the state variable
            state += (w * e_Speed.GetValue(buffer.TimeRatio)) / 50.0;

            // clear the frame buffer
            buffer.Clear();

            // this is the number of non-black colors we need to show
            int colorCount = buffer.ColorCount;

            // this is the number of repeats of the color palette
            int paletteRepeat = colorCount * e_Palette_Repeat.GetValue(buffer.TimeRatio);

            // this is the distance between spirals in pixels
            int columnGap = w / paletteRepeat;

            // this is the thickness of each spiral in pixels
            int thickness = (columnGap * e_Thickness.GetValue(buffer.TimeRatio) / 100) + 1;

            // determine whether we're moving left to right or vice versa
            bool isLeft = e_Direction == SpiralDirection.left_to_right;

            // offset is the coordinate of the left-most pixel of the spiral at the top of the frame
            // dividing by 10 is to control the speed
            long offset = (long)state * (isLeft ? 1 : -1) / 10;

            // The sign of rotation also sets the order in which each band's columns are visited
            // below.
            int rotation = e_Rotation.GetValue(buffer.TimeRatio);
            int thickness_change = e_Thickness_Change.GetValue(buffer.TimeRatio);

            // calculate the rotation of the spiral using the rotation paramter
            // 80 is an empirically determined constant
            double tangentState = Math.Tan( (double) rotation / 80.0);

            // timebase for thickness change
            if (thickness_change > 0)
            {
                // calculate the sine wave to adjust the thickness
                double remaining_width = columnGap - thickness;
                // The wave runs from 0 to 1 on EffectTick. For example, gap 16 and thickness 9
                // leave 7 spare pixels, and a wave value of 0.5 adds 3 for a thickness of 12, so a
                // band never grows past the gap.
                double sine_wave = (Math.Sin((double) buffer.EffectTick  / (17 - thickness_change)) / 2.0) + .5;
                thickness += (int)(remaining_width * sine_wave);
            }

            // iterate through the number of repeats
            for (int i = 0; i < paletteRepeat; i++)
            {
                // offset adjusts the rotation of the entire spiral.  by adding this
                // step value the spirals will be rendered next to each other.
                long columnOffset = offset + i * w / paletteRepeat;

                // pick the color for this spiral (not used if colors aren't set to blend)
                int whichColor = i % colorCount;
                // With blend on, this colour is replaced for each pixel below.
                Color color = buffer.GetColor(whichColor);

                // go through the thickness (grab up to 'thickness' pixels horizontal for
                // each vertical pixel.  This makes the spiral fatter and not just one
                // pixel wide.
                for (int x = 0; x < thickness; x++)
                {
                    // xoff counts from the band's left edge; when rotation is negative the loop
                    // starts from the right edge instead.
                    int xoff = rotation >= 0 ? x : thickness - x - 1;
                    // The leftmost column of this band in row 0, before the lean is added.
                    long rowOffset = columnOffset + xoff;

                    // T is the height of the buffer, so go through each pixel of
                    // a column at a time and calculate its color.
                    for (int t = 0; t < h; t++)
                    {
                        // determine target column. (modulus in C# can legitimately return negatives)
                        // So make sure we get the true mod here.

                        int X = Convert.ToInt32((rowOffset + (long)(t * tangentState)) % (long)w);
                        // C# % keeps the dividend's sign, so a remainder of -3 with w = 50 becomes
                        // 47. The cast to long truncates the lean toward zero.
                        X = X < 0 ? X + w : X;

                        // check if we need to use the ALL COLORS BLEND option
                        // to determine the color of this pixel.
                        if (e_Blend)
                        {
                            // determine the scale factor (in the range of 0..1)
                            color = buffer.GetMultiColorBlend((double)(h - t - 1) / (double)h, false);
                        }

                        // 3D shading scales the HSV value of the palette or blend colour according
                        // to the pixel's place across the band.
                        if (e_Show_3D != Spiral_3D.none)
                        {
                            // calculate the 3D shading for this pixel, using the trail_left parameter
                            // to determine which side should be dark
                            HSVValue hsv = HSV.Color2HSV(color);
                            // at the left of the spiral, we want to use the value to fade up to 
                            // its existing max, at the right of the spiral we want to fade down
                            // from its max to zero.
                            double scale = e_Show_3D == Spiral_3D.trail_left ? xoff + 1 : thickness - xoff;
                            // With thickness 4, trail_left scales brightness to 0.25, 0.5, 0.75
                            // and 1 from the left edge to the right, and trail_right reverses
                            // that.
                            hsv.value *= scale / thickness;
                            // The shaded pixel is written as HSV at the wrapped column X.
                            buffer.SetHSV(X, t, hsv);
                        }
                        else
                        {
                            // just set the calculated color to the frame buffer
                            buffer.SetColor(X, t, color);
                        }
                    }
                }
            }
        }
    }
}

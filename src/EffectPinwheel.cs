/*
 * Draws a pinwheel of curved arms that turn about a movable centre, one frame for each Render
 * call. Its settings live in IntRange fields. Parms2String and String2Parms save and load them in
 * one fixed order, ResetParms sets the defaults, and ImportParms maps keys from another program
 * onto them. Render reads each range once for the current TimeRatio. It fills each arm as a closed
 * curve on a temporary bitmap through DrawArm and calcPoint, copies that bitmap into the buffer,
 * and then advances the angle field. The angle keeps its value between frames until ResetState is
 * called with newEffect true.
 */
namespace ZenriVel.PixelEditor.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Holds the pinwheel settings and one piece of per-effect state, the rotation angle in
    /// radians, which Render reads and then advances.
    /// </summary>
    internal sealed class EffectPinwheel : EffectBaseLOR
    {
        #region Parameters

        // min, max, min label, max label

        private IntRange m_Number_of_Arms = new IntRange(1, 10, "1", "10");
        /// <summary>
        /// Render reads this and the other ranges through GetValue with buffer.TimeRatio, so a
        /// range's value can differ from frame to frame within one effect.
        /// </summary>
        public IntRange e_Number_of_Arms { get { return m_Number_of_Arms; } }

        private IntRange m_Arm_Width = new IntRange(1, 10, "Thin", "Fat");
        public IntRange e_Arm_Width { get { return m_Arm_Width; } }

        private IntRange m_Arm_Length = new IntRange(1, 200, "Short", "Long");
        public IntRange e_Arm_Length { get { return m_Arm_Length; } }

        /// <summary>
        /// The sign of the bend decides which way the arms curve, and Render also flips the sign of
        /// the arm width when the bend is negative.
        /// </summary>
        private IntRange m_Arm_Bend = new IntRange(-10, 10, "CW", "CCW");
        public IntRange e_Arm_Bend { get { return m_Arm_Bend; } }

        /// <summary>
        /// color_per_arm fills arm i with palette colour i modulo the colour count; inner_and_outer
        /// shades each arm from colour 0 at the centre to colour 1 at the tip.
        /// </summary>
        public enum PinwheelColorMode { color_per_arm, inner_and_outer };
        public PinwheelColorMode e_Color_Mode { get; set; }

        /// <summary>
        /// When true, Render subtracts the per-frame angle step instead of adding it.
        /// </summary>
        public Boolean e_CCW { get; set; }

        private IntRange m_Speed = new IntRange(0, 50, "Slow", "Fast");
        public IntRange e_Speed { get { return m_Speed; } }

        private IntRange m_Left_Right = new IntRange(-50, 50, "Left", "Right");
        public IntRange e_Left_Right { get { return m_Left_Right; } }

        private IntRange m_Top_Bottom = new IntRange(-50, 50, "Top", "Bottom");
        public IntRange e_Top_Bottom { get { return m_Top_Bottom; } }

        #endregion

        // the current angle of rotation
        private double angle;

        // convert parameters to string

        public override string Parms2String()
        {
            // String2Parms reads the pieces back by position in this same order, so arm length
            // stays seventh even though it is declared third; reordering would misread saved
            // strings.
            return
                e_Number_of_Arms.ToString() + parmsep +
                e_Arm_Width.ToString() + parmsep +
                e_Arm_Bend.ToString() + parmsep +
                e_Color_Mode.ToString() + parmsep +
                e_CCW.ToString() + parmsep +
                e_Speed.ToString() + parmsep +
                e_Arm_Length.ToString() + parmsep +
                e_Left_Right.ToString() + parmsep +
                e_Top_Bottom.ToString();
        }

        // convert string to user interface settings

        public override void String2Parms(string parmString)
        {
            // Resetting first means a short string leaves the later ranges and e_CCW at their
            // defaults; for example, a six-piece string keeps arm length 100 and centre offsets 0.
            ResetParms();

            String[] pieces = parmString.Split(parmsepch);

            if (pieces.Length >= 1)
                e_Number_of_Arms.FromString(pieces[0]);

            if (pieces.Length >= 2)
                e_Arm_Width.FromString(pieces[1]);

            if (pieces.Length >= 3)
                e_Arm_Bend.FromString(pieces[2]);

            if (pieces.Length >= 4)
            {
                PinwheelColorMode mode;
                // If parsing fails, the out value is the enum default, color_per_arm.
                Enum.TryParse(pieces[3], out mode);
                e_Color_Mode = mode;
            }

            if (pieces.Length >= 5)
                e_CCW = Convert.ToBoolean(pieces[4]);

            if (pieces.Length >= 6)
                e_Speed.FromString(pieces[5]);

            if (pieces.Length >= 7)
                e_Arm_Length.FromString(pieces[6]);

            if (pieces.Length >= 8)
                e_Left_Right.FromString(pieces[7]);

            if (pieces.Length >= 9)
                e_Top_Bottom.FromString(pieces[8]);
        }


        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            // Any other program name leaves every setting as it was.
            if (programNameVersion == ImportXlights3)
            {
                String val;

                if (dicParms.TryGetValue("SLIDER_Pinwheel_Arms", out val))
                    e_Number_of_Arms.SetLockedValue(val);

                if (dicParms.TryGetValue("SLIDER_Pinwheel_Thickness", out val))
                    e_Arm_Width.SetLockedValue(Convert.ToInt32(val) / 11 + 1);

                if (dicParms.TryGetValue("SLIDER_Pinwheel_Twist", out val))
                    e_Arm_Bend.SetLockedValue(Convert.ToInt32(val) / 36);

                if (dicParms.TryGetValue("CHECKBOX_Pinwheel_Rotation", out val))
                    e_CCW = val != "0";      // no zero detected on Checkbox in xLights 3.4.8

                if (dicParms.TryGetValue("SLIDER_Speed", out val))
                    e_Speed.SetLockedValue(Convert.ToInt32(val) * 5 / 2);
            }
        }


        public override void ResetParms()
        {
            e_Number_of_Arms.SetLockedValue(3);
            e_Arm_Width.SetLockedValue(1);
            e_Arm_Length.SetLockedValue(100);
            e_Arm_Bend.SetLockedValue(0);
            e_Color_Mode = PinwheelColorMode.color_per_arm;
            e_CCW = false;
            e_Speed.SetLockedValue(12);
            e_Left_Right.SetLockedValue(0);
            e_Top_Bottom.SetLockedValue(0);
        }


        /// <summary>
        /// The angle is kept while an effect continues, so rotation carries on smoothly across
        /// calls that are not a new start.
        /// </summary>
        public override void ResetState(Boolean newEffect)
        {
            // when an effect first begins rendering, set our angle back to the beginning.
            if (newEffect)
                angle = 0;
        }


        // convert from polar to Cartesian coordinates and round to the nearest integer
        // when done
        private Point calcPoint(Point center, double radius, double angle)
        {
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even value.
            // Bitmap y grows downward, so increasing angles turn clockwise on screen.
            return new Point(Convert.ToInt32(center.X + radius * Math.Cos(angle)), Convert.ToInt32(center.Y + radius * Math.Sin(angle)));
        }


        /// <summary>
        /// Draw a single arm of the pinwheel
        /// </summary>
        private void DrawArm(Graphics g, Point center, double radius, double angle, double armWidth, double bend, int armNumber)
        {
            ///
            /// Start building a list of points to create the curve that describes the pinwheel arms.
            /// If you want to experiment with extending this effect, this is probably the place
            /// to start looking.  You can dramatically alter the shape of these arms
            /// to be virtually anything.
            ///

            List<Point> pts = new List<Point>();
            // The four points are the centre, a half-radius point turned by the bend, the tip at
            // full radius on the arm's own angle, and a half-radius point a further armWidth back.
            // FillClosedCurve passes a smooth curve through them, giving a leaf-shaped arm.
            pts.Add(center);
            pts.Add(calcPoint(center, radius / 2, angle + bend));
            pts.Add(calcPoint(center, radius, angle));
            pts.Add(calcPoint(center, radius / 2, angle + bend - armWidth));

            switch (e_Color_Mode)
            {
                case PinwheelColorMode.color_per_arm:
                    // The modulo cycles the palette; for example, five arms with three colours use
                    // colours 0, 1, 2, 0, 1.
                    using (SolidBrush b = new SolidBrush(buffer.GetColor(armNumber % buffer.ColorCount)))
                        g.FillClosedCurve(b, pts.ToArray());
                    break;
                case PinwheelColorMode.inner_and_outer:
                    // The gradient runs along the line from the centre to the tip point pts[2]. A
                    // tip rounded onto the centre gives it no direction and the arm no area.
                    if (pts[2] == center)
                        break;
                    using (System.Drawing.Drawing2D.LinearGradientBrush b = new System.Drawing.Drawing2D.LinearGradientBrush(center, pts[2], buffer.GetColor(0), buffer.GetColor(1)))
                        g.FillClosedCurve(b, pts.ToArray());
                    break;
            }
        }

        /// <summary>
        /// Draw pinwheels
        /// </summary>
        public override void Render()
        {
           
            int h = buffer.height;
            int w = buffer.width;

            // A zero-sized bitmap cannot be created, so an empty buffer draws nothing and also
            // leaves the angle unchanged for this frame.
            if (h == 0 || w == 0)
            {
                return;
            }

            int arm_Length = e_Arm_Length.GetValue(buffer.TimeRatio);
            int arm_Width = e_Arm_Width.GetValue(buffer.TimeRatio);
            int arm_Bend = e_Arm_Bend.GetValue(buffer.TimeRatio);
            int arm_Number = e_Number_of_Arms.GetValue(buffer.TimeRatio);
            int Left_Right = e_Left_Right.GetValue(buffer.TimeRatio);
            int Top_Bottom = e_Top_Bottom.GetValue(buffer.TimeRatio);

            using (Bitmap t = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(t))
                {

                    // the radius of each arm, in pixels.
                    double arm_Radius = buffer.DiagLen * arm_Length / 200;

                    // the width of each arm, in radians
                    double arm_Width_Angle = (2 * Math.PI / 64) * arm_Width;

                   // the bend of each arm, in radians
                    double arm_Bend_Angle = (2 * Math.PI / 64) * arm_Bend;

                      // make sure for CCW arms are still wider than zero
                    if (arm_Bend_Angle < 0)
                        arm_Width_Angle = -arm_Width_Angle;

                    // Dividing by 101 maps -50..50 into 0..w-1; for example, with w = 100, -50
                    // gives 0, 0 gives 49 and 50 gives 99. This keeps the SetPixel below inside
                    // the bitmap.
                    Point center = new Point(w * (Left_Right + 50) / 101, h * (Top_Bottom + 50) / 101);

                    // for each arm, calculate its angle in radians and draw it.
                    for (int i = 0; i < arm_Number; i++)
                        DrawArm(g, center, arm_Radius, angle + 2 * Math.PI * i / arm_Number, arm_Width_Angle, arm_Bend_Angle, i);

                    // add a dot in the center of the image
                    t.SetPixel(center.X, center.Y, buffer.GetColor(0));

                    // convert the temporary bitmap into the frame buffer
                }
                
                // The Graphics object has been disposed by this point, so the copy happens after
                // all drawing on t.
                buffer.LoadBitmap(t);
             }

            // increment the state - how much depends on the speed.
            double speed = e_Speed.GetValue(buffer.TimeRatio);

            // With the default speed of 12, the angle moves 0.06 rad per frame, about 105 frames
            // per full turn. The value is never wrapped back into 0..2π.
            angle += (e_CCW) ? -speed / 200 : speed / 200;
        }
    }
}

/*
 * Animates meteors on a pixel buffer. Each Render call clears the buffer and spawns new meteors at
 * random along one edge or around the centre. It then draws every live meteor with a fading tail,
 * moves it, and drops the ones that have left the buffer. Meteors live in two lists, one for
 * straight-line meteors and one for radial ones, which persist between frames and are emptied
 * whenever state is zero, as ResetState sets it for a new effect. Per-frame movement comes from
 * the speed setting through a tenths accumulator. Settings serialize to a separator-joined string
 * in a fixed order and can be imported from ImportXlights3 parameter names.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
    /// <summary>
    /// The IntRange settings are read every frame with GetValue(buffer.TimeRatio) rather than held
    /// as fixed numbers.
    /// </summary>
    internal sealed class EffectMeteors : EffectBaseLOR
    {
        /// <summary>
        /// Enum member names are written by ToString and read back by Enum.TryParse, so renaming a
        /// member stops saved strings from restoring it.
        /// </summary>
        public enum MeteorsColorScheme
        {
            rainbow,
            range,
            palette
        }

        /// <summary>
        /// up and down share RenderMeteorsVertical, and left and right share
        /// RenderMeteorsHorizontal; the second of each pair is drawn by mirroring one coordinate.
        /// </summary>
        public enum MeteorsType
        {
            down,
            up,
            left,
            right,
            implode,
            explode,
            icicles
        }

        //Color Scheme
        public MeteorsColorScheme e_Color_Scheme { get; set; }

        //Meteor Count
        private IntRange m_Meteor_Count = new IntRange(1, 100, "Few", "Many");
        /// <summary>
        /// Each renderer compares this value with random.Next(MaxCountProb), so it is a spawn
        /// chance of value/400 per row, column or attempt per frame: 10 gives 2.5%, 100 gives 25%.
        /// </summary>
        public IntRange e_Meteor_Count { get { return m_Meteor_Count; } }

        //Tail Length
        private IntRange m_Tail_Length = new IntRange(1, 100, "Short", "Long");
        /// <summary>
        /// The renderers scale it as size * value / (size + 80) + 1, so the tail is always at least
        /// one pixel long.
        /// </summary>
        public IntRange e_Tail_Length { get { return m_Tail_Length; } }

        //Effect
        public MeteorsType e_Meteors_Effect { get; set; }

        //Swirl Intensity
        private IntRange m_Swirl_Intensity = new IntRange(0, 20, "None", "Max");
        /// <summary>
        /// 0 gives straight meteors; the straight renderers use it as a sideways swing of swirl *
        /// size / 80 pixels, the radial ones as 0.01 radian of turn per unit per frame.
        /// </summary>
        public IntRange e_Swirl_Intensity { get { return m_Swirl_Intensity; } }

        //Speed
        private IntRange m_Speed = new IntRange(1, 50, "Slow", "Fast");
        /// <summary>
        /// Added to state every frame; ten accumulated units move meteors one pixel (see Render).
        /// </summary>
        public IntRange e_Speed { get { return m_Speed; } }

        /// <summary>
        /// Field order must match the indexes 0–5 that String2Parms reads.
        /// </summary>
        public override string Parms2String()
        {
            return e_Color_Scheme.ToString() + parmsep +
                e_Meteor_Count.ToString() + parmsep +
                e_Tail_Length.ToString() + parmsep +
                e_Meteors_Effect.ToString() + parmsep +
                e_Swirl_Intensity.ToString() + parmsep +
                e_Speed.ToString();
        }

        public override void String2Parms(string parmString)
        {

            // Reset first, so any field missing from a shorter string keeps its default value.
            ResetParms();

            string[] parms = parmString.Split(parmsepch);

            if (parms.Length >= 1)
            {
                MeteorsColorScheme newColorScheme;
                // If the text does not parse, TryParse sets the out value to the enum's zero
                // member, so the scheme becomes rainbow instead of keeping its old value.
                Enum.TryParse(parms[0], out newColorScheme);
                e_Color_Scheme = newColorScheme;
            }

            if (parms.Length >= 2)
            {
                e_Meteor_Count.FromString(parms[1]);
            }

            if (parms.Length >= 3)
            {
                e_Tail_Length.FromString(parms[2]);
            }

            if (parms.Length >= 4)
            {
                MeteorsType newMeteorsType;
                // An unparsable name likewise yields the zero member, down.
                Enum.TryParse(parms[3], out newMeteorsType);
                e_Meteors_Effect = newMeteorsType;
            }

            if (parms.Length >= 5)
            {
                e_Swirl_Intensity.FromString(parms[4]);
            }

            if (parms.Length >= 6)
            {
                e_Speed.FromString(parms[5]);
            }
        }

        /// <summary>
        /// Acts only when the name equals ImportXlights3. The two CHOICE keys are read with the
        /// dictionary indexer, so they must be present, while SLIDER keys are optional and skipped
        /// when absent. Choice text that matches no case leaves that setting as it was.
        /// </summary>
        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            if (programNameVersion == ImportXlights3)
            {
                switch (dicParms["CHOICE_Meteors_Type"])
                {
                    case "Rainbow":
                        e_Color_Scheme = MeteorsColorScheme.rainbow;
                        break;
                    case "Range":
                        e_Color_Scheme = MeteorsColorScheme.range;
                        break;
                    case "Palette":
                        e_Color_Scheme = MeteorsColorScheme.palette;
                        break;
                }

                switch (dicParms["CHOICE_Meteors_Effect"])
                {
                    case "Down":
                        e_Meteors_Effect = MeteorsType.down;
                        break;
                    case "Up":
                        e_Meteors_Effect = MeteorsType.up;
                        break;
                    case "Left":
                        e_Meteors_Effect = MeteorsType.left;
                        break;
                    case "Right":
                        e_Meteors_Effect = MeteorsType.right;
                        break;
                    case "Implode":
                        e_Meteors_Effect = MeteorsType.implode;
                        break;
                    case "Explode":
                        e_Meteors_Effect = MeteorsType.explode;
                        break;
                    case "Icicles":
                        e_Meteors_Effect = MeteorsType.icicles;
                        break;
                }

                string parmValue;

                if (dicParms.TryGetValue("SLIDER_Meteors_Count", out parmValue))
                {
                    e_Meteor_Count.SetLockedValue(parmValue);
                }

                if (dicParms.TryGetValue("SLIDER_Meteors_Length", out parmValue))
                {
                    e_Tail_Length.SetLockedValue(parmValue);
                }
                if (dicParms.TryGetValue("SLIDER_Meteors_Swirl_Intensity", out parmValue))
                {
                    e_Swirl_Intensity.SetLockedValue(parmValue);
                }

                if (dicParms.TryGetValue("SLIDER_Speed", out parmValue))
                {
                    // Scales by 2.5 in integer arithmetic: 10 becomes 25 and 7 becomes 35/2 = 17;
                    // Convert.ToInt32 throws on non-numeric text.
                    e_Speed.SetLockedValue(Convert.ToInt32(parmValue) * 5 / 2);
                }

            }
        }

        public override int RecommendedThumbnailFrame
        {
            get { return 6; }
        }

        public override void ResetParms()
        {
            e_Color_Scheme = MeteorsColorScheme.rainbow;
            e_Meteor_Count.SetLockedValue(10);
            e_Tail_Length.SetLockedValue(25);
            e_Meteors_Effect = MeteorsType.down;
            e_Swirl_Intensity.SetLockedValue(0);
            e_Speed.SetLockedValue(12);
        }

        /// <summary>
        /// Only a new effect restarts; state 0 makes the next Render empty both meteor lists and
        /// the accumulators.
        /// </summary>
        public override void ResetState(bool newEffect) {
            if ( newEffect) {
                state = 0;
            }
        }

        public override void Render()
        {
            // Cached in fields because GetHeadColor and the MeteorRadialClass constructor read
            // them, so they must be set before any renderer spawns meteors.
            BufferHt = buffer.height;
            BufferWi = buffer.width;
            hsv0 = buffer.GetHSV(0);
            hsv1 = buffer.GetHSV(1);
            colorcnt = buffer.ColorCount;

            // Every frame is redrawn from the meteor lists, so nothing from the previous frame
            // stays on the buffer.
            buffer.Clear();
            // The check runs before state is increased, so the first frame after ResetState(true)
            // always starts from empty lists.
            if (state == 0)
            {
                meteors.Clear();
                meteorsRadial.Clear();
                lastState = 0;
                remainder = 0;
            }

            state += e_Speed.GetValue(buffer.TimeRatio);

            int lstate = (int)(state - lastState) + remainder;
            lastState = state;
            // Tenths of a pixel carry over between frames: with speed 12, lstate runs 12, 14, 16,
            // 18, 20, so mspeed is 1, 1, 1, 1, 2 and remainder is 2, 4, 6, 8, 0, giving six pixels
            // over five frames.
            mspeed = lstate / 10;
            remainder = lstate - mspeed * 10;


            switch (e_Meteors_Effect)
            {
                case MeteorsType.down:
                case MeteorsType.up:
                    RenderMeteorsVertical();
                    break;
                case MeteorsType.left:
                case MeteorsType.right:
                    RenderMeteorsHorizontal();
                    break;
                case MeteorsType.implode:
                    RenderMeteorsImplode();
                    break;
                case MeteorsType.explode:
                    RenderMeteorsExplode();
                    break;
                case MeteorsType.icicles:
                    RenderIcicleDrip();
                    break;
            }
        }

        /// <summary>
        /// Called once per tail pixel, so for rainbow each tail pixel gets its own random hue;
        /// range and palette tails start from the head colour and are dimmed by the caller.
        /// </summary>
        private HSVValue GetTailColor(HSVValue headcolor)
        {
            switch (e_Color_Scheme)
            {
                case MeteorsColorScheme.rainbow:
                    return buffer.GetRandomHue();
                default:
                    return headcolor;
            }

        }

        /// <summary>
        /// range picks between the two colours cached in Render; palette picks colour index
        /// random.Next(colorcnt), from 0 to colorcnt - 1.
        /// </summary>
        private HSVValue GetHeadColor()
        {
            switch (e_Color_Scheme)
            {
                case MeteorsColorScheme.rainbow:
                    return buffer.GetRandomHue();
                case MeteorsColorScheme.range:
                    return buffer.GetColorInRange(hsv0, hsv1);
                default:
                    return buffer.GetHSV(random.Next(colorcnt));
            }

        }

        /// <summary>
        /// Spawns heads on row BufferHt - 1 of randomly chosen columns and moves them toward row 0
        /// by mspeed. The tail covers rows mc.y to mc.y + TailLength - 1, on the side the meteor
        /// came from.
        /// </summary>
        private void RenderMeteorsVertical()
        {
            int BufferHt = buffer.height;
            int BufferWi = buffer.width;
            // Height 50 and tail 25 give 50 * 25 / 130 = 9 in integer division, plus 1, for 10
            // pixels.
            int TailLength = BufferHt * e_Tail_Length.GetValue(buffer.TimeRatio) / (BufferHt + 80) + 1;
            int MeteorCount = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = e_Swirl_Intensity.GetValue(buffer.TimeRatio);

            for (int x = 0; x < BufferWi; x++)
            {
                if (random.Next(MaxCountProb) < MeteorCount)
                {
                    MeteorClass mc = new MeteorClass() { x = x, y = BufferHt - 1, hsv = GetHeadColor() };
                    meteors.Add(mc);
                }
            }
            int cnt = 0;
            // cnt numbers meteors from 1 in list order and shifts each one's swing phase by
            // cnt/100 radian, so neighbouring meteors do not sway in step.
            foreach (MeteorClass mc in meteors)
            {
                cnt++;
                for (int y = 0; y < TailLength; y++)
                {
                    HSVValue tailHSV = GetTailColor(mc.hsv);
                    // Brightness falls linearly, from full value on row 0 to 1/TailLength of it on
                    // the last tail row.
                    tailHSV.value *= (1.0 - (double)y / (double)TailLength);
                    double angle = mc.y / 5.0 + (cnt) / 100.0;
                    // Swirl 20 on a 40-wide buffer swings up to 10 columns; the phase advances 0.2
                    // radian for each row the head moves.
                    int xcurve = (int)((swirl * BufferWi / 80.0) * Math.Sin(angle));
                    int buffx = (mc.x + xcurve);
                    int buffy = (mc.y + y);
                    if (e_Meteors_Effect == MeteorsType.up)
                    {
                        // A head at row BufferHt - 1 mirrors to row 1, so the same decreasing mc.y
                        // draws a meteor moving the other way.
                        buffy = BufferHt - buffy;   //reverse direction
                    }
                    // Coordinates outside the buffer reach this call, for example negative rows as
                    // a meteor leaves or columns pushed past the edge by swirl.
                    buffer.CheckThenSetHSV(buffx, buffy, tailHSV);
                }
                mc.y -= mspeed;
            }
            // A meteor is kept until its whole tail has passed below row 0.
            meteors.RemoveAll(item => item.y + TailLength < 0);

        }


        /// <summary>
        /// Same scheme as RenderMeteorsVertical with the axes swapped: heads spawn in column
        /// BufferWi - 1 of random rows, move toward column 0, and carry their tail in increasing x.
        /// </summary>
        private void RenderMeteorsHorizontal()
        {
            int BufferHt = buffer.height;
            int BufferWi = buffer.width;
            int TailLength = (BufferWi * e_Tail_Length.GetValue(buffer.TimeRatio)) / (BufferWi + 80) + 1;
            int MeteorCount = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = e_Swirl_Intensity.GetValue(buffer.TimeRatio);

            for (int y = 0; y < BufferHt; y++)
            {
                if (random.Next(MaxCountProb) < MeteorCount)
                {
                    MeteorClass mc = new MeteorClass() { x = BufferWi - 1, y = y, hsv = GetHeadColor() };
                    meteors.Add(mc);
                }
            }
            int cnt = 0;
            foreach (MeteorClass mc in meteors)
            {
                cnt++;
                for (int x = 0; x < TailLength; x++)
                {
                    HSVValue tailHSV = GetTailColor(mc.hsv);
                    tailHSV.value *= (1.0 - (double)x / (double)TailLength);
                    double angle = mc.x / 5.0 + (cnt) / 100.0;
                    int ycurve = (int)((swirl * BufferHt / 80.0) * Math.Sin(angle));
                    int buffx = (mc.x + x);
                    int buffy = (mc.y + ycurve);
                    if (e_Meteors_Effect == MeteorsType.right)
                    {
                        // A head at column BufferWi - 1 mirrors to column 1, turning leftward
                        // motion into rightward motion.
                        buffx = BufferWi - buffx;   //reverse direction
                    }
                    buffer.CheckThenSetHSV(buffx, buffy, tailHSV);
                }
                mc.x -= mspeed;
            }
            meteors.RemoveAll(item => item.x + TailLength < 0);

        }

        /// <summary>
        /// Radial meteors start outside the buffer at a random angle and travel toward the buffer
        /// centre, with their tail trailing outward and turning by swirl each frame.
        /// </summary>
        private void RenderMeteorsImplode()
        {
            double halfdiag = buffer.DiagLen / 2.0;
            // Half-diagonal 30 and tail 25 give 30 * 25 / 110 + 1 ≈ 7.82, which Convert.ToInt32
            // rounds to 8.
            int TailLength = Convert.ToInt32((halfdiag * e_Tail_Length.GetValue(buffer.TimeRatio) / (halfdiag + 80)) + 1);
            int MeteorCount = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = 0.01 * (e_Swirl_Intensity.GetValue(buffer.TimeRatio));

            int origx = buffer.width / 2;
            int origy = buffer.height / 2;

            // Spawn attempts per frame equal height plus width, each with the MeteorCount/400
            // chance, so larger buffers get more radial meteors.
            int extra = buffer.height + buffer.width;
            for (int y = 0; y < extra; y++)
            {
                if (random.Next(MaxCountProb) < MeteorCount)
                {
                    // The start distance of halfdiag + TailLength puts the whole tail beyond the
                    // buffer's half-diagonal.
                    MeteorRadialClass mc = new MeteorRadialClass(this, halfdiag + TailLength);
                    meteorsRadial.Add(mc);
                }
            }
            foreach (MeteorRadialClass mc in meteorsRadial)
            {
                double c = Math.Cos(mc.angle);
                double s = Math.Sin(mc.angle);
                for (int x = 0; x < TailLength; x++)
                {
                    HSVValue tailHSV = GetTailColor(mc.hsv);
                    double xd = (double)x;
                    tailHSV.value *= (1.0 - xd / TailLength);
                    double xdist = xd + mc.distance;
                    // Points at or past the centre are skipped, so tails vanish into the middle
                    // instead of crossing it.
                    if (xdist > 1.0)
                    {
                        // Subtracting means angle 0 approaches from the side of larger x and moves
                        // toward decreasing x.
                        int buffx = (int)(origx - (c * xdist));
                        int buffy = (int)(origy - (s * xdist));
                        
                        buffer.CheckThenSetHSV(buffx, buffy, tailHSV);
                    }
                }
                mc.distance -= mspeed;
                mc.angle += swirl;
            }

            // Once distance is below -TailLength, every tail point has xdist below zero and
            // nothing more would be drawn.
            meteorsRadial.RemoveAll(item => item.distance < -TailLength);

        }

        /// <summary>
        /// Radial meteors are born at the centre and fly outward. Their tail grows one pixel per
        /// frame up to TailLength and is brightest at the head.
        /// </summary>
        private void RenderMeteorsExplode()
        {
            double halfdiag = buffer.DiagLen / 2.0;
            int TailLength = Convert.ToInt32((halfdiag * e_Tail_Length.GetValue(buffer.TimeRatio) / (halfdiag + 80)) + 1);
            int MeteorCount = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = 0.01 * (e_Swirl_Intensity.GetValue(buffer.TimeRatio));

            int origx = buffer.width / 2;
            int origy = buffer.height / 2;

            int extra = buffer.height + buffer.width;
            for (int y = 0; y < extra; y++)
            {
                if (random.Next(MaxCountProb) < MeteorCount)
                {
                    MeteorRadialClass mc = new MeteorRadialClass(this, 0);
                    meteorsRadial.Add(mc);
                }
            }
            foreach (MeteorRadialClass mc in meteorsRadial)
            {
                double c = Math.Cos(mc.angle);
                double s = Math.Sin(mc.angle);
                for (int x = 0; x < TailLength; x++)
                {
                    // cnt starts at 1 and rises every frame, so a new meteor shows 1 pixel, then
                    // 2, and so on until TailLength caps it.
                    if (x < mc.cnt)
                    {
                        HSVValue tailHSV = GetTailColor(mc.hsv);
                        double xd = (double)x;
                        // Brightness rises outward: pixel 0 is black and the outermost drawn pixel
                        // is brightest.
                        tailHSV.value *= (xd / TailLength);
                        int buffx =(int)(origx + c * (xd + mc.distance));
                        int buffy =(int)(origy + s * (xd + mc.distance));
                        buffer.CheckThenSetHSV(buffx, buffy, tailHSV);
                    }
                }
                mc.distance += mspeed;
                mc.angle += swirl;
                mc.cnt++;
            }

            // Dropped once the innermost tail point lies beyond halfdiag + TailLength from the
            // centre.
            meteorsRadial.RemoveAll(item => item.distance > halfdiag + TailLength);

        }

        /// <summary>
        /// Like RenderMeteorsVertical, but each drip gets a stop row h below which nothing is
        /// drawn. Tail rows are grey, with the head colour kept at the tip.
        /// </summary>
        private void RenderIcicleDrip()
        {
            int BufferHt = buffer.height;
            int BufferWi = buffer.width;
            int TailLength = BufferHt * e_Tail_Length.GetValue(buffer.TimeRatio) / (BufferHt + 80) + 1;
            int MeteorCount = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = e_Swirl_Intensity.GetValue(buffer.TimeRatio);

            for (int x = 0; x < BufferWi; x++)
            {
                if (random.Next(MaxCountProb) < MeteorCount)
                {
                    // random.Next(2 * BufferHt) / 3 on a 30-row buffer gives h from 0 to 19.
                    MeteorClass mc = new MeteorClass() { x = x, y = BufferHt - 1, h = random.Next(2 * BufferHt) / 3, hsv = GetHeadColor() };
                    meteors.Add(mc);
                }
            }
            int cnt = 0;
            foreach (MeteorClass mc in meteors)
            {
                cnt++;
                for (int y = 0; y < TailLength; y++)
                {
                    HSVValue tailHSV;
                    // Example with h = 10, mc.y = 7 and TailLength 5: rows 7 to 11 are computed,
                    // rows 7 to 9 are hidden by the h test below, row 10 (y = 3 <= 10 - 7) gets
                    // the head colour, and row 11 is grey at value 0.4.
                    if (y == 0 || y <= (mc.h - mc.y))
                    {
                        tailHSV = mc.hsv;
                    }
                    else
                    {
                        tailHSV.value = 0.4;
                        tailHSV.hue = tailHSV.saturation = 0.0;
                    }
                    double angle = mc.y / 5.0 + (cnt) / 100.0;
                    int xcurve = (int)((swirl * BufferWi / 80.0) * Math.Sin(angle));
                    int buffx = (mc.x + xcurve);
                    int buffy = (mc.y + y);
                    if (e_Meteors_Effect == MeteorsType.up)
                    {
                        buffy = BufferHt - buffy;   //reverse direction
                    }
                    if (buffy >= mc.h)
                    {
                        buffer.CheckThenSetHSV(buffx, buffy, tailHSV);
                    }
                }
                mc.y -= mspeed;
            }
            // Dropped once the head row is below -h.
            meteors.RemoveAll(item => item.y < - item.h);

        }

        /// <summary>
        /// One straight or icicle meteor: head column and row in buffer pixels, and a head colour
        /// fixed at spawn; h is set only by RenderIcicleDrip.
        /// </summary>
        private class MeteorClass
        {
            public int x;
            public int y;
            public HSVValue hsv;
            public int h; //for icicle effect
        }

        private List<MeteorClass> meteors = new List<MeteorClass>();

        /// <summary>
        /// One radial meteor: its direction in radians, its distance from the buffer centre in
        /// pixels, and cnt, the drawn tail length that only RenderMeteorsExplode uses.
        /// </summary>
        private class MeteorRadialClass
        {
            public double angle;
            public double distance;
            public HSVValue hsv;
            public int cnt = 1;
            public MeteorRadialClass(EffectMeteors m, double newDistance)
            {
                distance = newDistance;
                hsv = m.GetHeadColor();
                // A one-row buffer allows only angles 0 or PI, so meteors stay on the row; a
                // one-column buffer allows only -PI/2 or PI/2.
                if (m.BufferHt == 1)
                {
                    angle = RandomProvider.GetThreadRandom().Next(2) * Math.PI;
                }
                else if (m.BufferWi == 1)
                {
                    angle = RandomProvider.GetThreadRandom().Next(2) * Math.PI - Math.PI / 2;
                }
                else
                {
                    angle = RandomProvider.GetThreadRandom().NextDouble() * 2.0 * Math.PI;
                }
            }
        }
        private List<MeteorRadialClass> meteorsRadial = new List<MeteorRadialClass>();

        /// <summary>
        /// Denominator of the spawn chance: a meteor spawns when random.Next(400) is below the
        /// count.
        /// </summary>
        private const int MaxCountProb = 400;

        /// <summary>
        /// Running total of speed units; it returns to 0 only through ResetState.
        /// </summary>
        private int state;

        private long lastState = 0;

        /// <summary>
        /// Leftover tenths carried into the next frame; 0–9 while speed values are non-negative.
        /// </summary>
        private int remainder = 0;

        /// <summary>
        /// Pixels every meteor moves this frame, set by Render before the renderer runs.
        /// </summary>
        private int mspeed;

        /// <summary>
        /// Set at the start of every Render and read by the MeteorRadialClass constructor to choose
        /// angles.
        /// </summary>
        private int BufferHt;
        private int BufferWi;
        private int colorcnt;
        private HSVValue hsv0;
        private HSVValue hsv1;

        /// <summary>
        /// Empties both meteor lists before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                meteors.Clear();
                meteorsRadial.Clear();
            }
            base.Dispose(disposing);
        }

    }
}

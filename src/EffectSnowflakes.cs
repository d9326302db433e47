/*
 * Animates falling snowflakes that drift sideways and can pile up in columns along row 0 of the
 * buffer. FlakeList holds each flake's position between frames, and DepthList holds one snow
 * height per column. Render rebuilds the flakes through RegenSnowflakes whenever the count or type
 * setting changes. It then moves every flake and sends landed or fallen flakes back above the top,
 * drawing each one through DrawFlake, and last paints the piles. ResetState forces a rebuild and
 * empties the piles at the start of a new effect. The settings methods save, load, reset and
 * import the five ranges in the same way the other effects do.
 */
namespace ZenriVel.PixelEditor.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Keeps the five setting ranges plus per-effect state (the flake list, column depths and the
    /// last count and type used) that persists across Render calls.
    /// </summary>
    internal sealed class EffectSnowflakes : EffectBaseLOR
    {
        #region Parameters

        // min, max, min label, max label

        private IntRange m_SnowflakeCount = new IntRange(1, 20, "Few", "Many");
        public IntRange e_SnowflakeCount { get { return m_SnowflakeCount; } }

        /// <summary>
        /// Values 0 to 4 pick one DrawFlake shape for every flake, and 5 makes RegenSnowflakes pick
        /// a shape for each flake at random.
        /// </summary>
        private IntRange m_SnowflakeType = new IntRange(0, 5, "Small", "Big | Random");
        public IntRange e_SnowflakeType { get { return m_SnowflakeType; } }

        /// <summary>
        /// Render turns this into a drift angle of π × value / 20, so ±8 tilts the fall by about
        /// ±1.26 rad.
        /// </summary>
        private IntRange m_Direction = new IntRange(-8, 8, "Left", "Right");
        public IntRange e_Direction { get { return m_Direction; } }

        private IntRange m_Speed = new IntRange(0, 50, "Slow", "Fast");
        public IntRange e_Speed { get { return m_Speed; } }

        /// <summary>
        /// Render turns this into a pile limit of h × value / Maximum rows; for example, h = 60 and
        /// value 50 out of a maximum of 100 allow 30 rows.
        /// </summary>
        private IntRange m_Accumulation = new IntRange(0, 100, "Shallow", "Deep");
        public IntRange e_Accumulation { get { return m_Accumulation; } }

        #endregion

        // convert parameters to string

        public override string Parms2String()
        {
            // String2Parms reads these pieces back in this exact order.
            return
                e_SnowflakeCount.ToString() + parmsep +
                e_SnowflakeType.ToString() + parmsep +
                e_Direction.ToString() + parmsep +
                e_Speed.ToString() + parmsep +
                e_Accumulation.ToString();
        }


        // convert string to user interface settings

        public override void String2Parms(string parmString)
        {
            // Resetting first leaves any missing trailing pieces at their defaults.
            ResetParms();

            String[] pieces = parmString.Split(parmsepch);

            if (pieces.Length >= 1)
                e_SnowflakeCount.FromString(pieces[0]);

            if (pieces.Length >= 2)
                e_SnowflakeType.FromString(pieces[1]);

            if (pieces.Length >= 3)
                e_Direction.FromString(pieces[2]);

            if (pieces.Length >= 4)
                e_Speed.FromString(pieces[3]);

            if (pieces.Length >= 5)
                e_Accumulation.FromString(pieces[4]);
        }


        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            if (programNameVersion == ImportXlights3)
            {
                // ImportParms does not call ResetParms, so without this line an import would keep
                // whatever accumulation was set before.
                e_Accumulation.SetLockedValue(0);   // Accumulation added in LOR

                String val;

                if (dicParms.TryGetValue("SLIDER_Snowflakes_Count", out val))
                    e_SnowflakeCount.SetLockedValue(val);

                if (dicParms.TryGetValue("SLIDER_Snowflakes_Type", out val))
                {
                    int snowType = Convert.ToInt32(val);
                    // Shifts the imported type down by one, with 0 mapped to 5 (random); for
                    // example, 3 becomes 2.
                    e_SnowflakeType.SetLockedValue(snowType == 0 ? 5 : snowType - 1);   // 0 = random
                }

                if (dicParms.TryGetValue("SLIDER_Speed", out val))
                    e_Speed.SetLockedValue(Convert.ToInt32(val) * 5 / 2);

                // Only the key's presence matters: its value is ignored and the direction goes to
                // full left.
                if (dicParms.TryGetValue("SLIDER_Snowstorm_Count", out val))
                    e_Direction.SetLockedValue(-8);
            }
        }

        public override void ResetParms()
        {
            e_SnowflakeCount.SetLockedValue(5);
            e_SnowflakeType.SetLockedValue(0);
            e_Direction.SetLockedValue(0);
            e_Speed.SetLockedValue(12);
            e_Accumulation.SetLockedValue(0);
        }

        ////////////////////////////////////////////////////////////////////////////////

        // the 'snowflake' class is used to track individual snowflakes

        private class SnowflakeClass
        {

            // coordinates are floating point to allow for variable rotation speed
            public double dx, dy;

            // angle offset applied to the drift of this snowflake
            public double delta_angle;

            // these two properties are used to access the snowflakes using integers
            public int x { get { return Convert.ToInt32(dx); } }
            /// <summary>
            /// Convert.ToInt32 rounds to the nearest integer with halves going to even, so a dy of
            /// 2.5 gives row 2.
            /// </summary>
            public int y { get { return Convert.ToInt32(dy); } }

            /// <summary>
            /// Selects the DrawFlake case; a value outside 0..4 matches no case and draws nothing.
            /// </summary>
            public int flaketype;

            // constructor
            public SnowflakeClass(int newX, int newY, int newType, int sign)
            {
                dx = (double)newX;
                dy = (double)newY;
                flaketype = newType;
                // RegenSnowflakes alternates sign between +1 and -1, so neighbouring flakes drift
                // 0.6 rad either side of the main direction.
                delta_angle = sign * 0.6;
            }
        }


        /// <summary>
        /// -1 never equals a valid count or type, so either field left at -1 makes the next Render
        /// rebuild the flakes.
        /// </summary>
        private int LastSnowflakeCount = -1;
        private int LastSnowflakeType = -1;
        /// <summary>
        /// One snow height per buffer column, indexed by x and counted in rows up from row 0;
        /// Render allocates it on first use.
        /// </summary>
        private int[] DepthList = null;
        /// <summary>
        /// Flakes persist between frames; Render moves them in place.
        /// </summary>
        private List<SnowflakeClass> FlakeList = new List<SnowflakeClass>();


        /// <summary>
        /// Setting LastSnowflakeType to -1 is enough to force a rebuild, since the type range is
        /// 0..5. The depths are cleared in place so an existing array of the right width is reused.
        /// </summary>
        public override void ResetState(Boolean newEffect)
        {
            // when an effect first begins rendering, reset the state
            if (newEffect)
            {
                LastSnowflakeType = -1;

                // clear the depth list also
                if (DepthList != null)
                    Array.Clear(DepthList, 0, DepthList.Length);
            }
        }

        public override void Render()
        {
            int h = buffer.height;
            int w = buffer.width;
            int snowflakeCount = e_SnowflakeCount.GetValue(buffer.TimeRatio);
            int snowflakeType = e_SnowflakeType.GetValue(buffer.TimeRatio);
            int direction = e_Direction.GetValue(buffer.TimeRatio);
            int speed = e_Speed.GetValue(buffer.TimeRatio);
            // Integer arithmetic; the pile limit is rounded down to whole rows.
            int snowDepth = h * e_Accumulation.GetValue(buffer.TimeRatio) / e_Accumulation.Maximum;

            // A new width gets a fresh zeroed array, so a size change drops all accumulated snow.
            if (DepthList == null || DepthList.Length != w)
                DepthList = new int[w];
    
            // regenerate the snowflake list if any parameters changed
            if (FlakeList.Count == 0 || snowflakeCount != LastSnowflakeCount || snowflakeType != LastSnowflakeType)
                RegenSnowflakes(snowflakeCount, snowflakeType);

            // clear the frame before rendering
            buffer.Clear();

            // For example, direction -4 gives about -0.628 rad, a drift to the left.
            double adjustedDirection = (Math.PI * direction) / 20.0;

            // limit the snow to above the accumulation height
            double min_record_y = h;
            // calculate maximum X depth
            int maxDepthX = Math.Min(DepthList.Length, w);

            // draw the snowflakes
            for (int i = 0; i < FlakeList.Count; i++)
            {
                // calculate angle adjustment based on speed
                double angle = adjustedDirection + FlakeList[i].delta_angle * (50 - speed) / 50.0;
                // The per-flake offset is scaled by (50 - speed) / 50, so at speed 50 every flake
                // falls along the same angle. For example, speed 12, direction 0 and offset 0.6
                // give angle 0.456, dx += 1.2 × sin 0.456 ≈ 0.53 and dy -= 0.6 × (cos 0.456 + 1) ≈
                // 1.14.
                FlakeList[i].dx += (speed / 20.0 * 2) * (Math.Sin(angle));
                // cos + 1 is never negative, so dy never increases: flakes only move toward row 0,
                // and at speed 0 they stay still.
                FlakeList[i].dy -= (speed / 20.0 * (Math.Cos(angle) + 1));

                // These loops wrap dx into 0..w inclusive; a value of exactly w is left as is.
                while (FlakeList[i].dx < 0)
                    FlakeList[i].dx += w;
                while (FlakeList[i].dx > w)
                    FlakeList[i].dx -= w;

                // x can round up to w, which the test below keeps out of DepthList.
                int x = FlakeList[i].x;
                int y = FlakeList[i].y;

                // A flake at or below its column's pile height counts as landed.
                if (x < DepthList.Length && y <= DepthList[x])
                {
                    // check near this point for a lower snow height
                    // the snowflake passed the height, establish minimum maximum region
                    int depthStart = Math.Max(0, x - 2);
                    // The search window is x-2..x+2, clipped to the array's bounds.
                    int depthEnd = Math.Min(maxDepthX - 1, x + 2);

                    // Because only a strictly lower neighbour replaces it, the flake's own column
                    // wins ties; otherwise the leftmost strictly lower column is chosen.
                    int minIndexX = x;

                    // find the lowest elevation of the snow,
                    // starting from the snowflake's own column
                    for (int nextx = depthStart; nextx <= depthEnd; ++nextx)
                    {
                        if (DepthList[nextx] < DepthList[minIndexX])
                        {
                            minIndexX = nextx;
                        }
                    }

                    // do not allow infinite accumulation
                    if (DepthList[minIndexX] < snowDepth)
                    {
                        // raise the lowest position of the snow
                        DepthList[minIndexX]++;
                    }
                    // A landed flake restarts at a random column and row min_record_y, which is h
                    // or above.
                    FlakeList[i].dx = random.Next(w);
                    // min_record_y starts at h and grows by one with each restart in this frame,
                    // so flakes restarted together begin one row apart instead of stacking on the
                    // same row.
                    FlakeList[i].dy = min_record_y;
                    min_record_y++;
                }
                else if (FlakeList[i].dy < 0)
                {
                    // snowflake has bottomed out, reset it at the top
                    FlakeList[i].dx = random.Next(w);
                    FlakeList[i].dy = min_record_y;
                    min_record_y++;
                }
               
                // The flake is drawn at its new position, including one just restarted at the top.
                DrawFlake(FlakeList[i]);
            }

            // find the current color - used to draw snow accumulation
            Color snowColor = buffer.GetColor(0);
            // draw the accumulated snow heights
            // depth entries above our framebuffer are ignored
            for (int i = 0; i < maxDepthX; i++)
            {
                // Clamping here means lowering the accumulation during an effect trims existing
                // piles at once.
                DepthList[i] = Math.Min(DepthList[i], snowDepth);
                // Fills rows 0 to depth - 1 of each column, so piles grow up from row 0.
                for (int j = 0; j < DepthList[i]; j++) {
                    buffer.SetColor(i,j, snowColor);
                    
                }
            }
        }

        /// <summary>
        /// Draws one flake centred on its rounded position, setting every pixel through
        /// CheckThenSetColor. Colour 1 is used for the centre and colour 0 for the surrounding
        /// pixels.
        /// </summary>
        private void DrawFlake(SnowflakeClass flake)
        {
            // fetch colors once for efficiency
            Color c0 = buffer.GetColor(0);
            Color c1 = buffer.GetColor(1);

            switch (flake.flaketype)
            {
                ///
                ///
                /// single pixel, 1 color
                ///
                case 0:
                    // Type 0: a single pixel in colour 0.
                    buffer.CheckThenSetColor(flake.x, flake.y, c0);
                    break;

                ///
                ///
                /// single pixel, 2 colors    traditional
                ///
                case 1:
                    // Type 1: a five-pixel plus sign.
                    buffer.CheckThenSetColor(flake.x, flake.y, c1);
                    buffer.CheckThenSetColor(flake.x - 1, flake.y, c0);
                    buffer.CheckThenSetColor(flake.x + 1, flake.y, c0);
                    buffer.CheckThenSetColor(flake.x, flake.y - 1, c0);
                    buffer.CheckThenSetColor(flake.x, flake.y + 1, c0);
                    break;

                ///
                ///
                /// single pixel, 2 colors    C-shape
                ///
                case 2:
                    buffer.CheckThenSetColor(flake.x, flake.y, c1);
                    // The pair is chosen anew on every frame, so this shape flickers between a
                    // horizontal and a vertical bar.
                    if (random.Next(2) == 0)
                    {
                        buffer.CheckThenSetColor(flake.x - 1, flake.y, c0);
                        buffer.CheckThenSetColor(flake.x + 1, flake.y, c0);
                    }
                    else
                    {
                        buffer.CheckThenSetColor(flake.x, flake.y - 1, c0);
                        buffer.CheckThenSetColor(flake.x, flake.y + 1, c0);
                    }
                    break;

                ///
                ///
                /// extended, 2 colors    Cross
                ///
                case 3:
                    buffer.CheckThenSetColor(flake.x, flake.y, c1);
                    // Type 3: a plus with arms two pixels long, nine pixels in all.
                    for (int ii = 1; ii <= 2; ii++)
                    {
                        buffer.CheckThenSetColor(flake.x - ii, flake.y, c0);
                        buffer.CheckThenSetColor(flake.x + ii, flake.y, c0);
                        buffer.CheckThenSetColor(flake.x, flake.y - ii, c0);
                        buffer.CheckThenSetColor(flake.x, flake.y + ii, c0);
                    }
                    break;

                ///
                ///
                /// regular, 2 colors    Traditional Snowflake
                ///
                case 4:
                    // Type 4 draws a five-pixel plus, then eight outer pixels one step diagonal
                    // from the plus ends, thirteen pixels in all.
                    buffer.CheckThenSetColor(flake.x, flake.y, c1);
                    buffer.CheckThenSetColor(flake.x - 1, flake.y, c0);
                    buffer.CheckThenSetColor(flake.x + 1, flake.y, c0);
                    buffer.CheckThenSetColor(flake.x, flake.y - 1, c0);
                    buffer.CheckThenSetColor(flake.x, flake.y + 1, c0);

                    buffer.CheckThenSetColor(flake.x - 1, flake.y + 2, c0);
                    buffer.CheckThenSetColor(flake.x + 1, flake.y + 2, c0);
                    buffer.CheckThenSetColor(flake.x - 1, flake.y - 2, c0);
                    buffer.CheckThenSetColor(flake.x + 1, flake.y - 2, c0);

                    buffer.CheckThenSetColor(flake.x + 2, flake.y - 1, c0);
                    buffer.CheckThenSetColor(flake.x + 2, flake.y + 1, c0);
                    buffer.CheckThenSetColor(flake.x - 2, flake.y - 1, c0);
                    buffer.CheckThenSetColor(flake.x - 2, flake.y + 1, c0);
                    break;
            }
        }

        /// <summary>
        /// Records the count and type it was built for, so Render rebuilds only when either
        /// changes.
        /// </summary>
        private void RegenSnowflakes(int snowflakeCount, int snowflakeType)
        {
            LastSnowflakeCount = snowflakeCount;
            LastSnowflakeType = snowflakeType;

            // this value arrived at by trial and error - 12x60 was our proving ground.
            int h = buffer.height;
            int w = buffer.width;

            FlakeList.Clear();
            // The flake count scales with buffer area and never drops below 2; for example, on
            // 12×60 the default 5 gives 5 × 720 / 600 = 6, while setting 1 gives 1 by division and
            // is raised to 2.
            int count = Math.Max(((snowflakeCount * w * h) / 600), 2);
            int sign = 1;
            for (int i = 0; i < count; i++)
            {
                // choices are 0-4 inclusive
                int shapeType = snowflakeType >= 5 ? random.Next(5) : snowflakeType;
                // Starting rows are spread over the whole height, so snow fills the frame from the
                // first frame instead of entering only from the top.
                FlakeList.Add(new SnowflakeClass(random.Next(w), random.Next(h), shapeType, sign));
                sign = sign * -1;
            }

        }

        /// <summary>
        /// clear lists as we shut down
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(Boolean disposing)
        {
            // FlakeList is null afterwards, so Render must not be called after disposal.
            if (disposing)
            {
                FlakeList.Clear();
                FlakeList = null;
            }
           
            base.Dispose(disposing);
        }
    }
}

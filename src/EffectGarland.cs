/*
 * Draws garlands, one per row or column, that move toward fixed resting lines and pile up against
 * them. A position counter sets how far the leading garland still has to travel; it is either
 * accumulated from the speed across frames or derived from the time ratio. Each later garland
 * trails the one before it by spacing + 2 steps and stops at its own resting line. The fill mode
 * picks the axis and the end where the pile forms, the garland type bends each line into a
 * repeating shape, and colours come from the buffer's blend at a position set by the garland's
 * index.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.PixelEditor.Effects
{
    sealed class EffectGarland : EffectBaseLOR
    {
        private IntRange m_GarlandType = new IntRange(0, 4, "Flat", "Adorned");
        private IntRange m_Spacing = new IntRange(0, 100, "Tight", "Apart");
        private IntRange m_Speed = new IntRange(0, 50, "Slow", "Fast");
        /// <summary>
        /// Accumulated movement. Only a new effect resets it, so other resets let the garlands
        /// continue from where they were.
        /// </summary>
        private double state = 0;

        public IntRange e_GarlandType { get { return m_GarlandType; } }

        public GarlandFill e_Garland_Fill { get; set; }

        public IntRange e_Spacing { get { return m_Spacing; } }

        public RepeatMode e_Repeat_Mode { get; set; }
       
        public IntRange e_Speed { get { return m_Speed; } }

        public override string Parms2String()
        {
            return e_GarlandType.ToString() + EffectBaseClass.parmsep +
                e_Spacing.ToString() + EffectBaseClass.parmsep +
                e_Repeat_Mode.ToString() + EffectBaseClass.parmsep +
                e_Speed.ToString() + EffectBaseClass.parmsep +
                e_Garland_Fill.ToString()
                ;
        }

        public override void String2Parms(string parmString)
        {
            // Field order must match Parms2String: type, spacing, repeat mode by name, speed, then
            // fill by name. Unparseable enums keep the ResetParms defaults.
            ResetParms();
            var parms = parmString.Split(EffectBaseClass.parmsepch);
            if (parms.Length > 0)
                e_GarlandType.FromString(parms[0]);
            if (parms.Length > 1)
                e_Spacing.FromString(parms[1]);
            RepeatMode newRepeat;
            if (parms.Length > 2 && Enum.TryParse<RepeatMode>(parms[2], out newRepeat))
                e_Repeat_Mode = newRepeat;
            if (parms.Length > 3)
                e_Speed.FromString(parms[3]);
            GarlandFill newFill;
            if (parms.Length > 4 && Enum.TryParse<GarlandFill>(parms[4], out newFill))
                e_Garland_Fill = newFill;
        }

        public override void ImportParms(string programNameVersion, Dictionary<String, String> dicParms)
        {
            if (programNameVersion == ImportXlights3)
            {
                string s;
                if (dicParms.TryGetValue("SLIDER_Garlands_Type", out s))
                    e_GarlandType.SetLockedValue(s);
                if(dicParms.TryGetValue("SLIDER_Garlands_Spacing",out s))
                    e_Spacing.SetLockedValue(s);
                if (dicParms.TryGetValue("SLIDER_Speed", out s))
                    e_Speed.SetLockedValue(s);
            }
        }

        public override void ResetParms()
        {
            e_GarlandType.SetLockedValue(0);
            e_Spacing.SetLockedValue(0);
            e_Repeat_Mode = RepeatMode.once_at_speed;
            e_Speed.SetLockedValue(12);
            e_Garland_Fill = GarlandFill.bottom_to_top;
        }

        public override void ResetState(bool newEffect)
        {
            if (newEffect)
                state = 0;
        }

        public override void Render()
        {
            int ii, jj;
            int height = buffer.height;
            int width = buffer.width;
            buffer.Clear();

            double speedActual = e_Speed.GetValue(buffer.TimeRatio);
            int spacing = e_Spacing.GetValue(buffer.TimeRatio);
            int garlandType = e_GarlandType.GetValue(buffer.TimeRatio);
            // Steps between successive garlands; spacing 0 gives 2.
            int garlandStep = Math.Max(1, spacing + 2);
            switch (e_Garland_Fill)
            {
                // An unrecognised fill leaves the frame blank after the Clear above.
                default:
                    return;
                case GarlandFill.bottom_to_top:
                case GarlandFill.top_to_bottom:
                    // Per-frame movement scales with buffer size: speed 12 on a 10-row buffer adds
                    // 2.4.
                    state += speedActual * height / 50.0;
                    // Travel, in quarter steps, needed for the last garland to arrive: 10 rows at
                    // spacing 0 give 10 * 2 * 4 = 80.
                    int GarlandsLimit = Math.Max(1, height * garlandStep * 4);
                    // With limit 80 and 10 rows, fit-to-duration ignores state and moves ii from
                    // 40 / 4 + 9 = 19 at time ratio 0 to 9 at ratio 1, where the first garland
                    // reaches its resting line. The other modes use ii =
                    // (80 - state mod 80) / 4, which falls from 20 toward 1 as state grows. Repeat
                    // wraps it, while once_at_speed holds ii at 0 after state reaches the limit.
                    if (e_Repeat_Mode == RepeatMode.once_fit_to_duration)
                    {
                        ii = (int)(Math.Max(0, GarlandsLimit - height * 4) * (1.0-buffer.TimeRatio))/4 + height - 1;
                        System.Diagnostics.Trace.WriteLine("Garland.Render GarlandsState="+ii+" limit="+GarlandsLimit);
                    }
                    else if (e_Repeat_Mode == RepeatMode.repeat_at_speed || state < GarlandsLimit)
                        ii = (GarlandsLimit - (int)(((long)state) % ((long)GarlandsLimit))) / 4;
                    else
                        ii = 0;

                    for (int yy = 0; yy < height; yy++)
                    {
                        // Garland yy lies garlandStep steps behind the one before it, and minY is
                        // its resting line, so garland 0 rests at index height - 1 and the last
                        // garland at 0.
                        int startX = ii - (yy * garlandStep);
                        int minY = height - yy - 1;
                        // Blend position grows with the garland index, from 0 for the first
                        // garland to just under 1 for the last.
                        double distance = (double)yy / height;

                        for (int xx = 0; xx < width; xx++)
                        {
                            // The shape offset only pushes points further out, so once a garland
                            // reaches its line the clamp to minY flattens it.
                            int endY = AdjustForGarlandType(startX, xx, garlandType);
                            if (endY < minY)
                                endY = minY;
                            // Points at or beyond height have not entered the buffer yet and are
                            // skipped.
                            if (endY < height)
                            {
                                // Mirrors the index: with 10 rows, 9 becomes 0.
                                if (e_Garland_Fill == GarlandFill.top_to_bottom)
                                    endY = height - endY - 1;
                                buffer.SetColorBlend(xx, endY, distance, false);
                            }
                        }
                    }
                    return;
                case GarlandFill.left_to_right:
                case GarlandFill.right_to_left:
                    // Same scheme as the row case, with columns and rows swapped and width in
                    // place of height.
                    state += speedActual * width / 50.0;
                    GarlandsLimit = Math.Max(1, width * garlandStep * 4);
                    if (e_Repeat_Mode == RepeatMode.once_fit_to_duration)
                    {
                        ii = (int)(Math.Max(0, GarlandsLimit - width * 4) * (1.0-buffer.TimeRatio))/4 + width - 1;
                        System.Diagnostics.Trace.WriteLine("Garland.Render GarlandsState="+ii+" limit="+GarlandsLimit);
                    }
                    else if (e_Repeat_Mode == RepeatMode.repeat_at_speed || state < GarlandsLimit)
                        ii = (GarlandsLimit - (int)(((long)state) % ((long)GarlandsLimit))) / 4;
                    else
                        ii = 0;

                    for (int xx = 0; xx < width; xx++)
                    {
                        int startY = ii - (xx * garlandStep);
                        int minX = width - xx - 1;
                        double distance = (double)xx / width;

                        for (int yy = 0; yy < height; yy++)
                        {
                            int endX = AdjustForGarlandType(startY, yy, garlandType);
                            if (endX < minX)
                                endX = minX;
                            if (endX < width)
                            {
                                if (e_Garland_Fill == GarlandFill.right_to_left)
                                    endX = width - endX - 1;
                                buffer.SetColorBlend(endX, yy, distance, false);
                            }
                        }
                    }
                    return;
            }
        }

        /// <summary>
        /// garlandType: Flat, Classic, Swag, Zigzag, Chevron garlands
        /// 0 - 4 (0 = Flat; 1 = Classic; 2 = Swag; 3 = Zigzag; 4 = Chevron)
        /// </summary>
        private int AdjustForGarlandType(int movementVar, int lateralVar, int garlandType)
        {
            int endPoint = movementVar;
            int lateralPos;

            // Offsets repeat along the lateral index. Classic adds 0,1,2,1,0 over each five
            // pixels, swag 0,2,4,2,0, zigzag 0,2,4,6,4,2 over six, and chevron 0,2,0,2,0; any
            // other type adds nothing. lateralVar is a loop index starting at 0, so the remainders
            // are never negative.
            switch (garlandType)
            {
                case 1:
                    // classic
                    lateralPos = lateralVar % 5;
                    if (lateralPos == 2)
                        endPoint += 2;
                    else if (lateralPos == 1 || lateralPos == 3)
                        endPoint++;
                    break;
                case 2:
                    // swag garlands
                    lateralPos = lateralVar % 5;
                    if (lateralPos == 2)
                        endPoint += 4;
                    else if (lateralPos == 1 || lateralPos == 3)
                        endPoint += 2;
                    break;
                case 3:
                    // zig zag
                    lateralPos = lateralVar % 6;
                    if (lateralPos == 3)
                        endPoint += 6;
                    else if (lateralPos == 2 || lateralPos == 4)
                        endPoint += 4;
                    else if (lateralPos == 1 || lateralPos == 5)
                        endPoint += 2;
                    break;
                case 4:
                    // chevron
                    lateralPos = lateralVar % 5;
                    if (lateralPos == 1 || lateralPos == 3)
                        endPoint += 2;
                    break;
            }

            return endPoint;
        }

        /// <summary>
        /// Stored by member name in the settings string, so renaming a member stops saved values
        /// from parsing.
        /// </summary>
        public enum GarlandFill
        {
            bottom_to_top,
            top_to_bottom,
            left_to_right,
            right_to_left
        }
    }
}

/*
 * Draws bands that grow or shrink from one edge, or from both sides of the centre, with an
 * optional curved swag at the band's leading edge. Progress along the width (limit) and height
 * (loops) comes from the time ratio or from a state counter that grows by the speed value each
 * frame. Direction 0 inverts the progress so that the band shrinks. For the two-phase movements,
 * the last limit and direction are kept between frames, so when progress wraps around the
 * direction flips. The two drawing helpers paint the solid band and then the swag steps from the
 * shared SwagArray.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectCurtain : EffectBaseLOR
    {
        public EffectCurtain() { }

        public CurtainEdge e_Curtain_Edge { get; set; }

        public enum CurtainEdge : int
        {
            left,
            center,
            right,
            bottom,
            middle,
            top
        }

        public CurtainMovement e_Movement { get; set; }

        /// <summary>
        /// Render uses the value as a number: open and close give direction 0 and 1, and the
        /// two-phase values modulo 2 give the starting direction.
        /// </summary>
        public enum CurtainMovement : int
        {
            open,
            close,
            open_then_close,
            close_then_open
        }

        private IntRange m_Swag_Width = new IntRange(0, 10, "None", "Large");

        public IntRange e_Swag_Width
        {
            get { return this.m_Swag_Width; }
        }

        public CurtainRepeatMode e_Repeat_Mode { get; set; }

        public enum CurtainRepeatMode : int
        {
            repeat_at_speed_blend_colors,
            repeat_at_speed_rotate_colors,
            once_at_speed,
            once_fit_to_duration
        }

        private IntRange m_Speed = new IntRange(0, 50, "Slow", "Fast");

        public IntRange e_Speed
        {
            get { return this.m_Speed; }
        }

        /// <summary>
        /// Frame counter that Render advances by the speed value after drawing. Only
        /// ResetState(true) sets it back to zero.
        /// </summary>
        private int state;
        /// <summary>
        /// Palette index used directly in rotate mode. It advances each time the progress wraps.
        /// </summary>
        private int colorIndex;
        /// <summary>
        /// Per-step inset of the swag edge. Render rebuilds it only when the step count changes.
        /// </summary>
        private List<int> SwagArray = new List<int>();
        /// <summary>
        /// Both fields keep values from the previous frame. A limit smaller than the last one
        /// signals that the progress has wrapped.
        /// </summary>
        private int LastCurtainDir;
        private int LastCurtainLimit;

        public override string Parms2String()
        {
            return e_Curtain_Edge.ToString() + parmsep
                + e_Movement.ToString() + parmsep
                + e_Swag_Width.ToString() + parmsep
                + e_Repeat_Mode.ToString() + parmsep
                + e_Speed.ToString();
        }
        public override void String2Parms(string parmString)
        {
            ResetParms();
            string[] substrings = parmString.Split(parmsepch);
            if (substrings.Length > 0)
            {
                CurtainEdge parmCurEdge;
                // Unlike the other effects, an unparseable name keeps the default set by
                // ResetParms.
                if (Enum.TryParse<CurtainEdge>(substrings[0], out parmCurEdge))
                {
                    e_Curtain_Edge = parmCurEdge;
                }
            }
            if (substrings.Length > 1)
            {
                CurtainMovement parmMove;
                if (Enum.TryParse<CurtainMovement>(substrings[1], out parmMove))
                {
                    e_Movement = parmMove;
                }
            }
            if (substrings.Length > 2)
            {
                e_Swag_Width.FromString(substrings[2]);
            }
            if (substrings.Length > 3)
            {
                string parmsString = substrings[3];
                // A bare repeat_at_speed value is read as the blend-colours repeat mode.
                if (parmsString == "repeat_at_speed")
                {
                    parmsString = "repeat_at_speed_blend_colors";
                }
                CurtainRepeatMode parmRepeat;
                if (Enum.TryParse<CurtainRepeatMode>(parmsString, out parmRepeat))
                {
                    e_Repeat_Mode = parmRepeat;
                }
            }
            if (substrings.Length > 4)
            {
                e_Speed.FromString(substrings[4]);
            }
        }
        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            if (programNameVersion == EffectBaseClass.ImportXlights3)
            {
                string parmValue;

                CurtainEdge curEdge;
                // These two choice keys are read with the indexer, so they must be present in the
                // dictionary.
                Enum.TryParse<CurtainEdge>(dicParms["CHOICE_Curtain_Edge"], out curEdge);
                e_Curtain_Edge = curEdge;

                CurtainMovement curMovement;
                // Spaces become underscores so a value such as "open then close" matches
                // open_then_close.
                Enum.TryParse<CurtainMovement>(dicParms["CHOICE_Curtain_Effect"].Replace(' ', '_'), out curMovement);
                e_Movement = curMovement;

                if (dicParms.TryGetValue("SLIDER_Curtain_Swag", out parmValue))
                {
                    e_Swag_Width.SetLockedValue(parmValue);
                }

                if (dicParms.TryGetValue("SLIDER_Speed", out parmValue))
                {
                    e_Speed.SetLockedValue(parmValue);
                }

                // Fit-to-time takes priority over repeat. If neither checkbox is set, the mode
                // falls through to once_at_speed.
                if (dicParms.TryGetValue("CHECKBOX_FitToTime", out parmValue))
                {
                    if (parmValue != "0")
                    {
                        e_Repeat_Mode = CurtainRepeatMode.once_fit_to_duration;
                        return;
                    }
                }

                if (dicParms.TryGetValue("CHECKBOX_Curtain_Repeat", out parmValue))
                {
                    if (parmValue != "0")
                    {
                        e_Repeat_Mode = CurtainRepeatMode.repeat_at_speed_blend_colors;
                        return;
                    }
                }

                e_Repeat_Mode = CurtainRepeatMode.once_at_speed;
            }
        }
        public override int RecommendedThumbnailFrame
        {
            get { return (6); }
        }
        public override void ResetParms()
        {
            e_Curtain_Edge = CurtainEdge.center;
            e_Movement = CurtainMovement.open;
            e_Swag_Width.SetLockedValue(0);
            e_Speed.SetLockedValue(12);
            e_Repeat_Mode = CurtainRepeatMode.once_at_speed;
        }
        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                state = 0;
                colorIndex = 0;
            }
        }
        public override void Render()
        {
            int limit;
            int loops;
            int dir;
            int height = buffer.height;
            int width = buffer.width;
            int swagParm = e_Swag_Width.GetValue(buffer.TimeRatio);
            // Ten seconds of ticks make one full sweep. For example, a 50 ms timer gives 200.
            int EffectResolution = ((1000 / (int)EffectBaseClass.TimerMilliseconds) * 10);
            buffer.Clear();

            int maxswag;
            double SwagGap;
            switch (e_Curtain_Edge)
            {
                case CurtainEdge.middle:
                case CurtainEdge.bottom:
                case CurtainEdge.top:
                    // Horizontal edges take the swag depth from height and vertical edges from
                    // width. SwagGap spreads the squared steps over the other dimension. For
                    // example, width 50 with maxswag 5 gives a gap of 1.96 and entries 0, 1, 7,
                    // 17, 31.
                    maxswag = (width > 1) ? (swagParm * height / 40) : 0;
                    SwagGap = (width - 1) / (double)(maxswag * maxswag);
                    break;
                default:
                    maxswag = (height > 1) ? (swagParm * width / 40) : 0;
                    SwagGap = (height - 1) / (double)(maxswag * maxswag);
                    break;
            }
            if (maxswag != SwagArray.Count)
            {
                SwagArray.Clear();
                for (int x = 0; x < maxswag; x++)
                {
                    SwagArray.Add((int)(SwagGap * x * x));
                }
            }
            if (e_Movement == CurtainMovement.open || e_Movement == CurtainMovement.close)
            {
                // Progress is proportional to the time ratio: a ratio of 0.5 on width 40 gives
                // limit 20.
                if (e_Repeat_Mode == CurtainRepeatMode.once_fit_to_duration)
                {
                    double timeRatio = this.buffer.TimeRatio;
                    limit = (int)(timeRatio * (width));
                    loops = (int)(timeRatio * (height));
                }
                else if (e_Repeat_Mode == CurtainRepeatMode.repeat_at_speed_blend_colors ||
                         e_Repeat_Mode == CurtainRepeatMode.repeat_at_speed_rotate_colors ||
                         state < EffectResolution)
                {
                    // For example, state 100 with a resolution of 200 on width 40 gives 100*41/200
                    // = 20. The width + 1 lets the band reach the full width just before it wraps.
                    limit = (state % EffectResolution) * (width + 1) / EffectResolution;
                    loops = (state % EffectResolution) * (height + 1) / EffectResolution;
                    // Wrap detection: progress that has dropped back since the last frame moves
                    // rotate mode to the next colour.
                    if (limit < LastCurtainLimit && e_Repeat_Mode == CurtainRepeatMode.repeat_at_speed_rotate_colors)
                    {
                        colorIndex = ++colorIndex % buffer.ColorCount;
                    }
                }
                else
                {
                    // once_at_speed holds the completed sweep once state passes one resolution.
                    limit = width;
                    loops = height;
                }
                dir = (int)e_Movement;
            }
            else
            {
                if (e_Repeat_Mode == CurtainRepeatMode.once_fit_to_duration)
                {
                    double timeRatio = this.buffer.TimeRatio;
                    // Each half of the duration makes a full sweep. For example, a ratio of 0.75
                    // on width 40 gives (0.25*2)*40 = 20.
                    limit = timeRatio <= 0.5 ? (int)(timeRatio * 2 * (width)) : (int)((timeRatio - .5) * 2 * width);
                    loops = timeRatio <= 0.5 ? (int)(timeRatio * 2 * (height)) : (int)((timeRatio - .5) * 2 * height);
                }
                else if (e_Repeat_Mode == CurtainRepeatMode.repeat_at_speed_blend_colors ||
                         e_Repeat_Mode == CurtainRepeatMode.repeat_at_speed_rotate_colors ||
                         state < EffectResolution * 2)
                {
                    limit = (state % EffectResolution) * (width + 1) / EffectResolution;
                    loops = (state % EffectResolution) * (height + 1) / EffectResolution;
                }
                else
                {
                    limit = 0;
                    loops = 0;
                }
                if (state == 0)
                {
                    // open_then_close (2) starts with direction 0, and close_then_open (3) starts
                    // with direction 1.
                    dir = (int)e_Movement % 2;
                    colorIndex = 0;
                }
                else if (limit < LastCurtainLimit)
                {
                    // Each wrap flips the direction. Rotate mode changes colour only when the new
                    // direction is nonzero.
                    dir = 1 - this.LastCurtainDir;
                    if (e_Repeat_Mode == CurtainRepeatMode.repeat_at_speed_rotate_colors && dir != 0)
                    {
                        colorIndex = ++colorIndex % buffer.ColorCount;
                    }
                }
                else
                {
                    dir = LastCurtainDir;
                }
                this.LastCurtainDir = dir;
            }
            // Stored before the inversion below, so the next frame's wrap test compares raw
            // progress.
            this.LastCurtainLimit = limit;
            if (dir == 0)
            {
                limit = width - limit;
                loops = height - loops;
            }

            switch (e_Curtain_Edge)
            {
                case CurtainEdge.left:
                    this.DrawCurtainHorizontal(true, limit, width);
                    break;
                case CurtainEdge.center:
                    {
                        // Each half gets half of the progress. For example, width 40 and limit 21
                        // give 11 of the 20 columns per side.
                        int xmain = (limit + 1) / 2;
                        int xmax = (width + 1) / 2;
                        this.DrawCurtainHorizontal(true, xmain, xmax);
                        this.DrawCurtainHorizontal(false, xmain, xmax);
                    }
                    break;
                case CurtainEdge.right:
                    this.DrawCurtainHorizontal(false, limit, width);
                    break;
                case CurtainEdge.top:
                    this.DrawCurtainVertical(true, loops, height);
                    break;
                case CurtainEdge.middle:
                    {
                        int ymain = (loops + 1) / 2;
                        int ymax = (height + 1) / 2;
                        this.DrawCurtainVertical(true, ymain, ymax);
                        this.DrawCurtainVertical(false, ymain, ymax);
                    }
                    break;
                case CurtainEdge.bottom:
                    this.DrawCurtainVertical(false, loops, height);
                    break;

            }
            // Advanced after drawing, so the first frame renders with state 0.
            state += e_Speed.GetValue(buffer.TimeRatio);
        }
        /// <summary>
        /// Fills xmain whole columns, then one swag column per SwagArray entry just past the band,
        /// each kept inside xmax. When LeftEdge is true, columns are mirrored to width - x - 1.
        /// Except in rotate mode, each column is coloured from a palette blend at position (xrevmax
        /// - x) / xmax.
        /// </summary>
        private void DrawCurtainHorizontal(bool LeftEdge, int xmain, int xmax)
        {
            int xrevmax = xmain + SwagArray.Count() - 1;
            Color curColor = buffer.GetColor(colorIndex);
            for (int x = 0; x < xmain; x++)
            {
                if (e_Repeat_Mode != CurtainRepeatMode.repeat_at_speed_rotate_colors)
                {
                    curColor = buffer.GetMultiColorBlend((double)(xrevmax - x) / (double)xmax, false);
                }
                int xindex = LeftEdge ? buffer.width - x - 1 : x;
                for (int y = 0; y < buffer.height; y++)
                {
                    buffer.SetColor(xindex, y, curColor);
                }
            }
            for (int x = 0; x < SwagArray.Count(); x++)
            {
                int xindex = xmain + x;
                if (xindex < xmax)
                {
                    if (e_Repeat_Mode != CurtainRepeatMode.repeat_at_speed_rotate_colors)
                    {
                        curColor = buffer.GetMultiColorBlend((double)(xrevmax - xindex) / (double)xmax, false);
                    }
                    if (LeftEdge)
                    {
                        xindex = buffer.width - xindex - 1;
                    }

                    // A swag column is filled from the last row down to just past SwagArray[x], so
                    // larger entries leave shorter columns.
                    for (int y = buffer.height - 1; y > SwagArray[x]; y--)
                    {
                        buffer.SetColor(xindex, y, curColor);
                    }
                }
            }
        }
        /// <summary>
        /// Fills ymain whole rows from the top, or mirrored from the bottom, then swag rows past
        /// the band that are trimmed by SwagArray[y] on both sides. The colour is chosen the same
        /// way as in the horizontal helper.
        /// </summary>
        private void DrawCurtainVertical(bool topEdge, int ymain, int ymax)
        {
            int yrevmax = ymain + SwagArray.Count() - 1;
            Color curColor = buffer.GetColor(colorIndex);
            for (int y = 0; y < ymain; y++)
            {
                if (e_Repeat_Mode != CurtainRepeatMode.repeat_at_speed_rotate_colors)
                {
                    curColor = buffer.GetMultiColorBlend((double)(yrevmax - y) / (double)ymax, false);
                }
                int yindex = topEdge ? y : buffer.height - y - 1;
                for (int x = 0; x < buffer.width; x++)
                {
                    buffer.SetColor(x, yindex, curColor);
                }
            }
            for (int y = 0; y < SwagArray.Count(); y++)
            {
                int yindex = ymain + y;
                if (yindex < ymax)
                {
                    if (e_Repeat_Mode != CurtainRepeatMode.repeat_at_speed_rotate_colors)
                    {
                        curColor = buffer.GetMultiColorBlend((double)(yrevmax - yindex) / (double)ymax, false);
                    }
                    if (!topEdge)
                    {
                        yindex = buffer.height - yindex - 1;
                    }
                    for (int x = SwagArray[y]; x < buffer.width - SwagArray[y]; x++)
                    {
                        buffer.SetColor(x, yindex, curColor);
                    }
                }
            }
        }
    }
}

/*
 * Lights random pixels in one of three modes: twinkle fades up then down, pulse fades down from
 * full, and flash holds a solid colour. Each buffer pixel has a TwinklePixel holding a tick
 * counter and a palette index; a negative state is off time counting up to zero, and positive
 * states step through the mode's brightness curve until it is set to a new negative wait. Render
 * derives cycle length from rate and coverage from density, and clears the list whenever the pixel
 * count, palette size, mode or layout changes. The chosen mode method refills the list. In the
 * interval layout only a density-proportional share of pixels ever advance.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectTwinkle : EffectBaseLOR
    {
        private class TwinklePixel
        {
            /// <summary>
            /// state is the signed tick counter described above, and colorIndex is the active
            /// palette position fixed for the pixel's lifetime.
            /// </summary>
            public TwinklePixel(int newState, int newColorIndex)
            {
                state = newState;
                colorIndex = newColorIndex;
            }

            public int state
            {
                get;
                set;
            }

            public int colorIndex
            {
                get;
                private set;
            }
        }

        private IntRange m_Density = new IntRange(0, 100, "Few", "Many");
        private IntRange m_Rate = new IntRange(0, 100, "Slow", "Fast");
        private List<TwinklePixel> pixelList = new List<TwinklePixel>();
        /// <summary>
        /// -1 never equals a real colour count, so the first Render always clears the list.
        /// </summary>
        private int lastColorCount = -1;
        public enum TwinkleMode { twinkle, pulse, flash };
        private TwinkleMode lastMode = TwinkleMode.twinkle;
        public enum TwinkleLayout { random, interval };
        private TwinkleLayout lastLayout = TwinkleLayout.random;
        /// <summary>
        /// Recomputed in ResetState so it follows the current TimerMilliseconds.
        /// </summary>
        private int IntervalLayoutOffTicks = 250 / (int)TimerMilliseconds;     // ~250 ms off time for twinkle

        public IntRange e_Density { get { return m_Density; } }

        public IntRange e_Rate { get { return m_Rate; } }

        public TwinkleMode e_Mode { get; set; }

        public TwinkleLayout e_Layout { get; set; }

        public override string Parms2String()
        {
            return e_Rate.ToString() + parmsep
                + e_Density.ToString() + parmsep
                + e_Mode.ToString() + parmsep
                + e_Layout.ToString();
        }

        public override void String2Parms(string parmString)
        {
            ResetParms();
            string[] values = parmString.Split(parmsepch);
            if (values.Length > 0)
            {
                // Rate is first here although the class declares density first; String2Parms must
                // keep this order.
                e_Rate.FromString(values[0]);
            }
            if (values.Length > 1)
            {
                e_Density.FromString(values[1]);
            }
            TwinkleMode tm;
            if (values.Length > 2 && Enum.TryParse(values[2], out tm))
            {
                e_Mode = tm;
            }
            TwinkleLayout tl;
            if (values.Length > 3 && Enum.TryParse(values[3], out tl))
            {
                e_Layout = tl;
            }
        }

        public override void ResetParms()
        {
            e_Rate.SetLockedValue(50);
            e_Density.SetLockedValue(25);
            e_Mode = TwinkleMode.twinkle;
            e_Layout = TwinkleLayout.random;
        }

        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                pixelList.Clear();
            }
            // Runs even when newEffect is false, unlike the list clear.
            IntervalLayoutOffTicks = 250 / (int) TimerMilliseconds;
        }

        public override void Render()
        {
            int height = buffer.height;
            int width = buffer.width;
            if (height == 0 || width == 0)
            {
                return;
            }

            // Cycle length in milliseconds falls as rate rises: rate 0 gives 1600, 50 gives 850,
            // 100 gives 100.
            int timingInterval = 1600 - (e_Rate.GetValue(buffer.TimeRatio) * 15);
            int density = e_Density.GetValue(buffer.TimeRatio);

            // The list is only emptied here; the mode method refills it with fresh random states
            // on the same frame.
            if (buffer.NumPixels != pixelList.Count || buffer.ColorCount != lastColorCount
                || e_Mode != lastMode || e_Layout != lastLayout)
            {
                pixelList.Clear();
                lastColorCount = buffer.ColorCount;
                lastMode = e_Mode;
                lastLayout = e_Layout;
            }

            // Cleared every frame, so any pixel not set below this frame stays black.
            buffer.Clear();

            if (density == 0)
            {
                // With zero density nothing is drawn and no pixel state advances.
                return;
            }

            switch (e_Mode)
            {
                case TwinkleMode.pulse:
                    {
                        RenderPulse(timingInterval, density);
                        break;
                    }

                case TwinkleMode.flash:
                    {
                        RenderFlash(timingInterval, density);
                        break;
                    }

                default:
                    {
                        RenderTwinkle(timingInterval, density);
                        break;
                    }
            }
        }

        private void RenderTwinkle(int timingInterval, int density)
        {
            // Twinkle Cycle (timingInterval)
            // 0% -> 50%  increase brightness to full
            // 50% -> 100%  decrease brightness back to black

            int length = buffer.NumPixels;
            // Larger density gives a larger divisor and so shorter random starting waits; with a
            // 50 ms timer and density 25 this is 1251, so a draw of 849 becomes -67 ticks.
            int rangeFactor = (((int) TimerMilliseconds * density) + 1);        // + 1 removes divide by zero
            // With a 50 ms timer an 850 ms cycle is 17 ticks, so halfTicksToFade is 8.
            int ticksToFade = (timingInterval / (int)TimerMilliseconds);             // get max fade value
            int halfTicksToFade = ticksToFade / 2;

            // populate list if pixel number has changed
            if (e_Layout == TwinkleLayout.interval)
            {
                // put pixels with random starting location

                int maxOffTicks = Math.Max(IntervalLayoutOffTicks, ticksToFade);            // off time is at least on time
                // Interval pixels start with a wait of up to the larger of the fixed off time and
                // the whole fade.
                while (pixelList.Count < length)
                {
                    pixelList.Add(new TwinklePixel(-random.Next(maxOffTicks), random.Next(buffer.ColorCount)));
                }
            }
            else
            {
                while (pixelList.Count < length)
                {
                    pixelList.Add(new TwinklePixel(-random.Next(timingInterval) * 100 / rangeFactor, random.Next(buffer.ColorCount)));
                }
            }

            int amountToIncrement = 0;  // if e_Layout == interval, use this to tell if we should increment a pixel's state

            // Pixels are indexed row by row, matching the DivRem split below.
            for (int i = 0; i < length; i++)
            {
                amountToIncrement += density;
                // In the interval layout the accumulator picks a fixed subset: with density 25 it
                // reaches 100 at i = 3, 7, 11, so only every fourth pixel ever advances and the
                // rest stay dark; at 100 every pixel advances.
                if (e_Layout != TwinkleLayout.interval || amountToIncrement >= 100)
                {
                    amountToIncrement -= 100;
                    
                    // wants a twinkle, increment this pixels state until on for a tick and off for a tick
                    // negative state values means the pixel is off until it reaches zero
                    int state = pixelList[i].state;
                    int x = 0;
                    // Math.DivRem returns the row and outputs the column for a row-major index.
                    int y = Math.DivRem(i, buffer.width, out x);
                    // The counter advances before the old value is used, so brightness is drawn
                    // for the pre-increment state.
                    pixelList[i].state++;
                    // States of zero or below are off time, so the pixel stays black this frame.
                    if (state >= 1)
                    {
                        HSVValue hsv = buffer.GetHSV(pixelList[i].colorIndex);

                        if (state <= halfTicksToFade)
                        {
                            // increasing to max value
                            hsv.value = (double)(state) / (double)halfTicksToFade;
                            // Rising half: with halfTicksToFade 8, state 4 gives value 0.5 and
                            // state 8 gives full brightness.
                            buffer.SetHSV(x, y, hsv);
                        }
                        else if (state <= ticksToFade)
                        {
                            // decreasing back to zero (this pixel will be black)
                            hsv.value = Math.Max(0.0, (double)(ticksToFade - state) / (double)halfTicksToFade);
                            // Falling half: with ticksToFade 17, state 12 gives (17-12)/8 = 0.625
                            // and state 17 gives 0.
                            buffer.SetHSV(x, y, hsv);
                        }
                        else
                        {
                            // past fade out
                            if (e_Layout == TwinkleLayout.interval)
                            {
                                pixelList[i].state = -random.Next(IntervalLayoutOffTicks);
                            }
                            else
                            {
                                // Random layout adds 100 before scaling, so every new wait is at
                                // least 100*100/rangeFactor ticks, which shortens as density
                                // rises.
                                pixelList[i].state = -((random.Next(timingInterval)) + 100) * 100 / rangeFactor;
                            }
                        }
                    }
                }
            }
        }

        private void RenderFlash(int timingInterval, int density)
        {
            // Flash Cycle (timingInterval)
            // 0% -> 50%  pixel is black
            // 50% -> 100%  pixel brightness does not change

            int length = buffer.NumPixels;
            // The lit part is half the cycle: 850 ms with a 50 ms timer gives 8 lit ticks.
            int ticksForFlash = (timingInterval / (int)TimerMilliseconds) / 2;                  // get flash duration
            // In the random layout, density 100 gives random.Next(1), which is always 0, so a
            // pixel relights at once; density 1 waits up to 99 ticks.
            int waitingFactor = (e_Layout == TwinkleLayout.interval) ? IntervalLayoutOffTicks : (101 - density);  // 1-100 value with 100 having shortest wait for startup (controls startup time of one pixel to another)
            int maxOffTicks = (e_Layout == TwinkleLayout.interval) ? Math.Max(IntervalLayoutOffTicks, ticksForFlash) : (101 - density);

            // populate list if pixel number has changed
            // put pixels with random starting location
            while (pixelList.Count < length)
            {
                pixelList.Add(new TwinklePixel(-random.Next(maxOffTicks), random.Next(buffer.ColorCount)));
            }

            int amountToIncrement = 0;  // if e_Layout == interval, use this to tell if we should increment a pixel's state

            for (int i = 0; i < length; i++)
            {
                amountToIncrement += density;
                if (e_Layout != TwinkleLayout.interval || amountToIncrement >= 100)
                {
                    amountToIncrement -= 100;
                    
                    // wants a flash, increment this pixels state until on for a tick and off for a tick
                    // negative state values means the pixel is off until it reaches zero
                    int state = pixelList[i].state;
                    int x = 0;
                    int y = Math.DivRem(i, buffer.width, out x);
                    pixelList[i].state++;
                    if (state >= 1)
                    {
                        // No fade: the pixel shows its full palette colour for states 1 through
                        // ticksForFlash, which is 8 frames when ticksForFlash is 8, and is then
                        // reset to a new wait.
                        buffer.SetColor(x, y, buffer.GetColor(pixelList[i].colorIndex));
                        if (state >= ticksForFlash)
                        {
                            pixelList[i].state = -random.Next(waitingFactor);
                        }
                    }
                }
            }
        }

        private void RenderPulse(int timingInterval, int density)
        {
            // Pulse Cycle (timingInterval)
            // 0% -> 50% pixel brightness transitions from 100% to 0%
            // 50% -> 100% pixel is black

            int length = buffer.NumPixels;
            // Same wait scaling as RenderTwinkle, so density shortens the random off time.
            int rangeFactor = (((int)TimerMilliseconds * density) + 1);        // + 1 removes divide by zero
            int ticksToFade = (timingInterval / (int)TimerMilliseconds);             // get max fade value

            // populate list if pixel number has changed
            if (e_Layout == TwinkleLayout.interval)
            {
                // put pixels with random starting location

                int maxOffTicks = Math.Max(IntervalLayoutOffTicks, ticksToFade);            // off time is at least on time
                while (pixelList.Count < length)
                {
                    pixelList.Add(new TwinklePixel(-random.Next(maxOffTicks), random.Next(buffer.ColorCount)));
                }
            }
            else
            {
                while (pixelList.Count < length)
                {
                    pixelList.Add(new TwinklePixel(-random.Next(timingInterval) * 100 / rangeFactor, random.Next(buffer.ColorCount)));
                }
            }

            int amountToIncrement = 0;  // if e_Layout == interval, use this to tell if we should increment a pixel's state

            for (int i = 0; i < length; i++)
            {
                amountToIncrement += density;
                if (e_Layout != TwinkleLayout.interval || amountToIncrement >= 100)
                {
                    amountToIncrement -= 100;               // for intervals only
                    
                    // wants a pulse, increment this pixels state until on for a tick and off for a tick
                    // negative state values means the pixel is off until it reaches zero
                    int state = pixelList[i].state;
                    int x = 0;
                    int y = Math.DivRem(i, buffer.width, out x);
                    pixelList[i].state++;
                    if (state >= 1)
                    {
                        HSVValue hsv = buffer.GetHSV(pixelList[i].colorIndex);

                        // Pulse starts near full and fades down: with ticksToFade 17, state 1
                        // gives 16/17 and state 17 gives 0, then state 18 resets.
                        if (state <= ticksToFade)
                        {
                            // decreasing back to zero (this pixel will be black)
                            hsv.value = Math.Max(0.0, (double) (ticksToFade - state) / (double) ticksToFade);
                            buffer.SetHSV(x, y, hsv);
                        }
                        else
                        {
                            if (e_Layout == TwinkleLayout.interval)
                            {
                                // Interval pixels wait up to the fixed off time before the next
                                // pulse.
                                pixelList[i].state = -random.Next(IntervalLayoutOffTicks);
                            }
                            else
                            {
                                pixelList[i].state = -((random.Next(timingInterval)) + 100) * 100 / rangeFactor;
                            }
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Drops all per-pixel state; a later Render would rebuild it.
                pixelList.Clear();
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Simulates fireworks as a list of independently moving particles. Each Render first advances and
 * ages every particle and drops the expired ones. It may then launch new explosions at random
 * points in the middle half of the buffer, according to the rate setting and rate-change mode, and
 * finally it clears the buffer and draws each remaining particle at its rounded position.
 * ResetState decides whether particles carry over, and firstTime limits all_at_beginning mode to
 * one burst. Particles take a random colour from the buffer's colour list and fade from full
 * brightness.
 */
using System;
using System.Collections.Generic;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
    sealed class EffectFireworks : EffectBaseLOR
    {
        private IntRange m_Explosion_Rate = new IntRange(1, 95, "Slow", "Rapid");
        private IntRange m_Particles_in_Explosion = new IntRange(1, 100, "Few", "Many");
        private IntRange m_Particle_Velocity = new IntRange(1, 10, "Slow", "Fast");
        private IntRange m_Particle_Fade = new IntRange(1, 100, "Quick", "Slow");
        /// <summary>
        /// Live particles. The list persists between Render calls unless ResetState or Dispose
        /// clears it.
        /// </summary>
        private List<FireworkFlake> flakeList = new List<FireworkFlake>();
        /// <summary>
        /// Stays true until a Render actually launches something, so in all_at_beginning mode the
        /// burst comes on the first frame that produces particles.
        /// </summary>
        private bool firstTime = true;

        public IntRange e_Explosion_Rate { get { return m_Explosion_Rate; } }
        public FireworksRateChange e_Rate_Change { get; set; }

        public IntRange e_Particles_in_Explosion { get { return m_Particles_in_Explosion; } }

        public IntRange e_Particle_Velocity { get { return m_Particle_Velocity; } }

        public IntRange e_Particle_Fade { get { return m_Particle_Fade; } }

        public FireworksPattern e_Explosion_Pattern { get; set; }

        public override string Parms2String()
        {
            return
                e_Explosion_Rate.ToString() + EffectBaseClass.parmsep +
                e_Particles_in_Explosion.ToString() + EffectBaseClass.parmsep +
                e_Particle_Velocity.ToString() + EffectBaseClass.parmsep +
                e_Particle_Fade.ToString() + EffectBaseClass.parmsep +
                e_Explosion_Pattern.ToString() + EffectBaseClass.parmsep +
                e_Rate_Change.ToString();
        }

        public override void String2Parms(string parmString)
        {
            // Fields are positional: the four ranges first, then the two enums by name. A missing
            // or unparseable enum keeps the ResetParms default.
            ResetParms();
            var parms = parmString.Split(EffectBaseClass.parmsepch);
            if (parms.Length > 0)
                e_Explosion_Rate.FromString(parms[0]);
            if (parms.Length > 1)
                e_Particles_in_Explosion.FromString(parms[1]);
            if (parms.Length > 2)
                e_Particle_Velocity.FromString(parms[2]);
            if (parms.Length > 3)
                e_Particle_Fade.FromString(parms[3]);

            FireworksPattern newPattern;
            if (parms.Length > 4 && Enum.TryParse<FireworksPattern>(parms[4], out newPattern))
                e_Explosion_Pattern = newPattern;

            FireworksRateChange newRate;
            if (parms.Length > 5 && Enum.TryParse<FireworksRateChange>(parms[5], out newRate))
                e_Rate_Change = newRate;
        }

        public override void ImportParms(string programNameVersion, Dictionary<String, String> dicParms)
        {
            if (programNameVersion == ImportXlights3)
            {
                string s;
                // Example: an imported 40 becomes 10, and any value below 8 gives the minimum 1.
                if (dicParms.TryGetValue("SLIDER_Fireworks_Number_Explosions", out s))
                    e_Explosion_Rate.SetLockedValue(Math.Max(1,Convert.ToInt32(s)/4)); // higher value seemed to give too many explosions
                if (dicParms.TryGetValue("SLIDER_Fireworks_Count", out s))
                    e_Particles_in_Explosion.SetLockedValue(s);
                if (dicParms.TryGetValue("SLIDER_Fireworks_Velocity", out s))
                    e_Particle_Velocity.SetLockedValue(s);
                if (dicParms.TryGetValue("SLIDER_Fireworks_Fade", out s))
                    e_Particle_Fade.SetLockedValue(s);
            }
        }

        public override int RecommendedThumbnailFrame { get { return 6; } }

        public override void ResetParms()
        {
            e_Explosion_Rate.SetLockedValue(10);
            e_Particles_in_Explosion.SetLockedValue(50);
            e_Particle_Velocity.SetLockedValue(2);
            e_Particle_Fade.SetLockedValue(30);
            e_Explosion_Pattern = FireworksPattern.normal;
            e_Rate_Change = FireworksRateChange.continuous;
        }

        public override void ResetState(bool newEffect)
        {
            // In all_at_beginning mode every reset clears the particles and rearms firstTime, not
            // only a new effect, so the single burst can happen again.
            if (newEffect || e_Rate_Change == FireworksRateChange.all_at_beginning)
            {
                flakeList.Clear();
                firstTime = true;
            }
        }

        public override void Render()
        {
            int height = buffer.height;
            int width = buffer.width;
            int colorCount = buffer.ColorCount;

            /* for all existing pixels... */
            foreach (FireworkFlake flake in flakeList)
                flake.UpdatePosition();

            // Expiry is tested after moving, so a particle is not drawn in the frame it passes the
            // lower or left side or fades out.
            flakeList.RemoveAll(item => item.HasExpired());

            /* handle launching new flakes */
            int explosionRate = e_Explosion_Rate.GetValue(buffer.TimeRatio);
            int numToLaunch = 0;
            switch (e_Rate_Change)
            {
                // Launch count scales with area: a 32 x 32 buffer at rate 10 gives 1024 * 10 /
                // 1024 = 10 explosions in one frame.
                case FireworksRateChange.all_at_beginning:
                    if (firstTime)
                        numToLaunch = (width * height * explosionRate) / 1024;
                    break;
                case FireworksRateChange.continuous:
                    // Each frame launches one explosion with a chance of explosionRate percent; a
                    // rate of 1 never launches.
                    if(explosionRate > 1 && random.Next(100) < explosionRate)
                        numToLaunch = 1;
                    break;
            }
            if (numToLaunch > 0)
            {
                // Centres fall in the middle half: for width 20, Next(10) + 5 gives 5..14. Buffers
                // under 4 wide use the midpoint, which is 0 for width 1 and so selects the line
                // explosion below.
                int x = (width >= 4) ? (random.Next(width/2) + (width/4)) : (width/2);
                int y = (height >= 4) ? (random.Next(height/2) + (height/4)) : (height/2);
                HSVValue hsv = buffer.GetHSV(random.Next(colorCount));
                int velocity = e_Particle_Velocity.GetValue(buffer.TimeRatio);
                int fade = e_Particle_Fade.GetValue(buffer.TimeRatio);
                /* if x==0 or y==0 then do a vertical or horizontal exposion */
                if (x == 0 || y == 0)
                {
                    // Six particles on one line, at one, two and three thirds of the velocity in
                    // both directions. Integer division makes velocity 2 give 0, 1 and 2.
                    for (int jj = 1; jj <= 3; jj++)
                    {
                        var adjustedVelocity = velocity * jj / 3;
                        flakeList.Add(new FireworkFlake(x, y, -adjustedVelocity, hsv, fade, e_Explosion_Pattern));
                        flakeList.Add(new FireworkFlake(x, y, adjustedVelocity, hsv, fade, e_Explosion_Pattern));
                    }
                }
                else
                {
                    // Particle count scales with area and is at least 2: 32 x 32 at setting 50
                    // gives 51200 / 2000 = 25 per explosion.
                    int numParticle = Math.Max(2, width*height*e_Particles_in_Explosion.GetValue(buffer.TimeRatio)/2000);
                    for (int ii = 0; ii < numToLaunch; ii++)
                    {
                        for (int jj = 0; jj < numParticle; jj++)
                            flakeList.Add(new FireworkFlake(x, y, velocity, hsv, fade, e_Explosion_Pattern));
                        // Only the first explosion uses the centre and colour chosen above. Each
                        // later one gets a new centre and colour, while velocity and fade are
                        // shared by all.
                        x = (width >= 4) ? (random.Next(width/2) + (width/4)) : (width/2);
                        y = (height >= 4) ? (random.Next(height/2) + (height/4)) : (height/2);
                        hsv = buffer.GetHSV(random.Next(colorCount));
                    }
                }

                firstTime = false;
            }

            // Cleared every frame, so only particles still in flakeList appear.
            buffer.Clear();
            foreach (FireworkFlake flake in flakeList)
                buffer.CheckThenSetHSV(flake.GetX(), flake.GetY(), flake.hsv);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                flakeList.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Position and step are doubles, so slow particles build up fractional movement before
        /// their rounded pixel changes.
        /// </summary>
        private class FireworkFlake
        {
            private double x;
            private double y;
            private double dx;
            private double dy;
            private double fadeRate;
            private bool applyGravity;
            public int cycles;
            public HSVValue hsv;

            /// <summary>
            /// A zero start coordinate makes a line explosion, with y checked first, so a start at
            /// (0, 0) moves horizontally. Otherwise the direction is random, limited to multiples
            /// of 90 degrees for the cross pattern, and the speed is a random fraction of velocity.
            /// </summary>
            public FireworkFlake(int xStart, int yStart, double velocity, HSVValue hsvColor, int fadeSetting, FireworksPattern pattern)
            {
                x = xStart;
                y = yStart;
                if (yStart == 0)
                {
                    dx = velocity;
                    dy = 0;
                    applyGravity = false;
                }
                else if(xStart == 0)
                {
                    dx = 0;
                    dy = velocity;
                    applyGravity = false;
                }
                else
                {
                    double radians;
                    if (pattern == FireworksPattern.cross)
                        radians = Math.PI * RandomProvider.GetThreadRandom().Next(4) / 2.0;
                    else
                        radians = 2.0 * Math.PI * RandomProvider.GetThreadRandom().NextDouble();
                    double vel = velocity*RandomProvider.GetThreadRandom().NextDouble();
                    dx = vel*Math.Cos(radians);
                    dy = vel*Math.Sin(radians);
                    applyGravity = true;
                }
                cycles = 0;
                hsv = hsvColor;
                // The launch colour's brightness is replaced, so every particle starts at full
                // value.
                hsv.value = 1.0;
                // A fade setting of 30 removes 1/30 of the value per update, so the particle
                // expires after about 31 updates.
                fadeRate = 1.0 / fadeSetting;
            }

            public void UpdatePosition()
            {
                x = x + dx;
                y = y + dy;
                // The pull grows with the square of age. At cycles 1000 (50 updates) it is 0.1
                // pixel per update, and at 9980 about 10.
                if (applyGravity)
                    y -= (cycles*cycles/10000000.0); // a little gravity pulling down in each period
                // Age advances by 20 per update, so the 10000 limit in HasExpired ends a particle
                // after 500 updates.
                cycles += 20;
                hsv.value -= fadeRate;
            }

            public bool HasExpired()
            {
                // Only the lower and left bounds are tested. Particles past the other edges stay
                // in the list until they age or fade out, and they are drawn through
                // CheckThenSetHSV.
                return (cycles >= 10000 || y < 0 || x < 0 || hsv.value < 0);
            }

            /// <summary>
            /// Convert.ToInt32 rounds to the nearest integer, sending exact halves to the even
            /// neighbour.
            /// </summary>
            public int GetX() { return Convert.ToInt32(x); }
            public int GetY() { return Convert.ToInt32(y); }
        }

        /// <summary>
        /// Saved and parsed by member name, so renaming a member stops older settings strings from
        /// restoring it.
        /// </summary>
        public enum FireworksPattern
        {
            normal,
            cross,
        }

        public enum FireworksRateChange
        {
            continuous,
            all_at_beginning
        }
    }
}

/*
 * An integer effect setting bounded by fixed limits that is either locked to one value or ramps
 * from a start value to an end value over the effect's time ratio. Effects read it with GetValue
 * each frame and save it with ToString and FromString: a plain number when locked, otherwise "R"
 * start "R" end.
 */
using System;

namespace ZenriVel.PixelEditor.Effects
{
    public class IntRange
    {
        private readonly int minValue;
        private readonly int maxValue;
        private readonly string m_StartLabel;
        private readonly string m_EndLabel;
        private int m_startValue;
        private int m_endValue;
        private bool m_StartEndLocked = true;

        public IntRange(int MinValue, int MaxValue, string LabelStart = "", string LabelEnd = "")
        {
            minValue = MinValue;
            maxValue = MaxValue;
            // A new range starts locked with both values at the minimum.
            m_startValue = MinValue;
            m_endValue = MinValue;
            m_StartLabel = LabelStart;
            m_EndLabel = LabelEnd;
        }

        // get only, data is Read Only
        public int Minimum { get { return minValue; } }

        // get only, data is Read Only
        public int Maximum { get { return maxValue; } }

        public int StartValue
        {
            get { return m_startValue; }
        }

        public int EndValue
        { 
            get { return m_endValue; }
        }

        // get only, data is Read Only
        public string StartLabel { get { return m_StartLabel; } }

        // get only, data is Read Only
        public string EndLabel { get { return m_EndLabel; } }

        public bool StartEndLocked
        {
            get { return m_StartEndLocked; }
            set
            {
                m_StartEndLocked = value;
                // when switching to locked state, make sure start and end are the same
                if (m_StartEndLocked)
                {
                    // Locking copies start into end, so a range that is unlocked later starts out
                    // flat.
                    m_endValue = m_startValue;
                }
            }
        }

        public void SetLockedValue(string newValue)
        {
            SetLockedValue(Convert.ToInt32(newValue));
        }

        public void SetLockedValue(int newValue)
        {
            // Out-of-range input is clamped: 80 on a 0..50 range stores 50.
            m_startValue = ClampedValue(newValue);
            StartEndLocked = true;
        }

        public int GetValue(double ratio)
        {
            if (ratio > 1.0)
            {
                ratio = 1.0;
            }
            
            if (!m_StartEndLocked)
            {
                // Rounds half up: start 10, end 20, ratio 0.25 gives 10 + (int)(2.5 + 0.5) = 13;
                // ratios above 1 have been capped, so the end value is never passed.
                return m_startValue + (int) ((ratio * (m_endValue - m_startValue)) + 0.5);
            }

            return m_startValue;
        }

        private int ClampedValue(int newValue)
        {
            return Math.Max(minValue, Math.Min(maxValue, newValue));
        }

        public void Update(StartStopSlider slider)
        {
            // The lock flag is set first so that the slider's values, read next, overwrite the
            // start-to-end copy the locked setter makes.
            StartEndLocked = slider.StartEndLocked;
            slider.GetValues(out m_startValue, out m_endValue);
        }

        public void FromString(string stringValue)
        {
            // start with just a plain number
            // "R", then
            // "h-value" "R", then
            // "l-value"

            if (!String.IsNullOrEmpty(stringValue))
            {
                if (stringValue.StartsWith("R"))
                {
                    // "R5R20" becomes "5R20" and splits into 5 and 20; any other shape leaves the
                    // current values unchanged.
                    string[] values = stringValue.Substring(1).Split('R');
                    if (values.Length == 2)
                    {
                        StartEndLocked = false;
                        m_startValue = ClampedValue(Convert.ToInt32(values[0]));
                        m_endValue = ClampedValue(Convert.ToInt32(values[1]));
                    }
                }
                else
                {
                    // A plain number is locked and clamped; Convert.ToInt32 throws on non-numeric
                    // text.
                    SetLockedValue(Convert.ToInt32(stringValue));
                }
            }
        }

        public override string ToString()
        {
            if (m_StartEndLocked)
            {
                return m_startValue.ToString();
            }
            
            return "R" + m_startValue.ToString() + "R" + m_endValue.ToString();
        }
    }

}

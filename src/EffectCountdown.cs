/*
 * Draws the whole number of seconds remaining as text, centred and moved vertically by an offset,
 * onto a bitmap that is then loaded into the buffer. The countdown start is tied to the buffer's
 * tick counter and is taken again whenever the seconds setting changes or a new effect resets the
 * remembered value. The font name is URL-escaped when saved and unescaped when loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectCountdown : EffectBaseLOR
    {
        private IntRange m_Font_Size = new IntRange(0, 100, "Small", "Large");
        /// <summary>
        /// Percent of buffer height, from -50 to 50. Positive values move the text down, towards
        /// larger y in the bitmap.
        /// </summary>
        private IntRange m_Position_Offset = new IntRange(-50, 50, "Top", "Bottom");

        public EffectCountdown() { }

        /// <summary>
        /// Starts at -1, so the first Render with any other nonzero setting captures a start tick.
        /// </summary>
        private decimal last_Seconds_To_Count = -1;
        private long countdown_start_ticks;

        public decimal e_Seconds_To_Count { get; set; }
        public string e_Font_Name { get; set; }
        public IntRange e_Font_Size
        {
            get { return this.m_Font_Size; }
        }
        public IntRange e_Position_Offset
        {
            get { return this.m_Position_Offset; }
        }

        public override string Parms2String()
        {
            return e_Seconds_To_Count.ToString() + parmsep
                + Uri.EscapeDataString(e_Font_Name) + parmsep
                + e_Font_Size.ToString() + parmsep
                + e_Position_Offset.ToString();
        }
        public override void String2Parms(string parmString)
        {
            ResetParms();
            string[] substrings = parmString.Split(parmsepch);
            if (substrings.Length > 0)
            {
                e_Seconds_To_Count = Convert.ToDecimal(substrings[0]);
            }
            if (substrings.Length > 1)
            {
                e_Font_Name = Uri.UnescapeDataString(substrings[1]);
            }
            if (substrings.Length > 2)
            {
                e_Font_Size.FromString(substrings[2]);
            }
            if (substrings.Length > 3)
            {
                e_Position_Offset.FromString(substrings[3]);
            }
        }
        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            if (programNameVersion == EffectBaseClass.ImportXlights3)
            {
                string parmValue;
                if (dicParms.TryGetValue("TEXTCTRL_Text_Line1", out parmValue))
                {
                    e_Seconds_To_Count = Convert.ToDecimal(parmValue);
                }
                if (dicParms.TryGetValue("SLIDER_Text_Position1", out parmValue))
                {
                    // Shifts a 0 to 100 slider into this range, so 50 becomes 0, meaning centred.
                    e_Position_Offset.SetLockedValue(Convert.ToInt32(parmValue) - 50);
                }
            }
        }
        public override void ResetParms()
        {
            e_Seconds_To_Count = 0.0m;
            e_Font_Name = "Arial";
            e_Font_Size.SetLockedValue(75);
            e_Position_Offset.SetLockedValue(0);
        }
        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                last_Seconds_To_Count = -1;
            }
        }
        public override void Render()
        {
            // A setting of zero gives a blank frame and does not capture a start tick.
            if (e_Seconds_To_Count == 0)
            {
                buffer.Clear();
                return;
            }
            // Changing the setting restarts the countdown from the current tick.
            if (e_Seconds_To_Count != last_Seconds_To_Count)
            {
                countdown_start_ticks = this.buffer.EffectTick;
                last_Seconds_To_Count = e_Seconds_To_Count;
            }
            // For example, a timer of 50 ms gives 20 ticks per second.
            int ticksPerSecond = (1000 / (int)EffectBaseClass.TimerMilliseconds);
            // Ceiling division of the remaining ticks, never below 0. With 10 seconds and 20 ticks
            // per second: after 1 tick it shows (200 - 1 + 19) / 20 = 10, and after 21 ticks it
            // shows 198 / 20 = 9. Fractional seconds in the setting are dropped by the int cast.
            int seconds = Math.Max(0, ((int)e_Seconds_To_Count * ticksPerSecond - (int)(this.buffer.EffectTick - countdown_start_ticks) + (ticksPerSecond - 1)) / ticksPerSecond);
            string displayText = seconds.ToString();
            int fontSize = e_Font_Size.GetValue(buffer.TimeRatio);
            int offset = e_Position_Offset.GetValue(buffer.TimeRatio);
            // Font size is a percent of buffer height with a 7-pixel minimum. For example, size 75
            // on a 40-row buffer gives 30 px.
            using (Font font = new Font(e_Font_Name, Math.Max(7, fontSize * this.buffer.height / 100), GraphicsUnit.Pixel))
            {
                using (Bitmap tempbmp = new Bitmap(this.buffer.width, this.buffer.height, PixelFormat.Format32bppRgb))
                {
                    using (Graphics dc = Graphics.FromImage(tempbmp))
                    {
                        using (SolidBrush text_brush = new SolidBrush(this.buffer.GetColor(0)))
                        {
                            // Single-bit, grid-fitted text keeps glyph pixels from being
                            // anti-aliased into partial colours.
                            dc.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                            SizeF text_size = dc.MeasureString(displayText, font);
                            // Centres the measured text, then adds offset percent of the height.
                            // For example, an offset of 25 on 40 rows moves it down 10 pixels.
                            dc.DrawString(displayText, font, text_brush, (this.buffer.width - text_size.Width) / 2, ((this.buffer.height - text_size.Height) / 2) + this.buffer.height * offset / 100);
                        }
                        this.buffer.LoadBitmap(tempbmp);
                    }
                }
            }
        }
    }
}

/*
 * Renders an HTML string as a white bitmap and slides it across the pixel buffer each frame.
 * Parms2String and String2Parms keep the settings as one separator-joined string, and ImportParms
 * maps another program's named settings onto them. Render rasterizes the text again only when the
 * text or the interpolated font size changes, and otherwise reuses the cached bitmap.
 * CalcRectMovement then turns the bitmap size and movement settings into an offset, carrying
 * position between frames in xOffset and yOffset. ResetState(true) makes the next Render rebuild
 * the bitmap and restart the movement.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using TheArtOfDev.HtmlRenderer.WinForms;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectText : EffectBaseLOR
    {
        private string _Text = string.Empty;
        private IntRange m_Font_Size = new IntRange(0, 150, "Small", "Large");
        private IntRange m_Speed = new IntRange(0, 50, "Slow", "Fast");
        private IntRange m_Position_Offset = new IntRange(-50, 50);
        private IntRange m_PeekABoo_Hold_Time = new IntRange(0, 100, "Short", "Long");
        private IntRange m_Bounce = new IntRange(0, 100, "None", "Large");
        /// <summary>
        /// Accumulated position, passed by reference into CalcRectMovement on every Render so
        /// movement continues from frame to frame.
        /// </summary>
        private double xOffset = 0.0;
        private double yOffset = 0.0;
        /// <summary>
        /// Cache key for the bitmap; the initial -1 font size cannot match any real size, so the
        /// first Render always rasterizes.
        /// </summary>
        private string lastText = string.Empty;
        private int lastFontSize = -1;
        private Bitmap bitmap = null;
        /// <summary>
        /// True until the first Render after ResetState(true); Render passes it to CalcRectMovement
        /// and then clears it.
        /// </summary>
        private bool resetLocation = true;

        public string e_Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        public IntRange e_Font_Size { get { return m_Font_Size; } }

        public EffectBaseClass.RectangleMovement e_Movement { get; set; }

        public IntRange e_Speed { get { return m_Speed; } }

        public IntRange e_Position_Offset { get { return m_Position_Offset; } }

        public IntRange e_PeekABoo_Hold_Time { get { return m_PeekABoo_Hold_Time; } }

        public IntRange e_Bounce { get { return m_Bounce; } }

        public bool e_Repeat { get; set; }

        public override string Parms2String()
        {
            // Field order here must match the indices String2Parms reads, with speed seventh after
            // bounce; escaping the text keeps separator characters typed in it from splitting the
            // field.
            return Uri.EscapeDataString(e_Text) + parmsep
                + e_Font_Size.ToString() + parmsep
                + e_Movement.ToString() + parmsep
                + e_Position_Offset.ToString() + parmsep
                + e_PeekABoo_Hold_Time.ToString() + parmsep
                + e_Bounce.ToString() + parmsep
                + e_Speed.ToString() + parmsep
                + e_Repeat.ToString();
        }

        public override void String2Parms(string parmString)
        {
            // Defaults are restored first, so a shorter string from an older save leaves later
            // settings at their defaults.
            ResetParms();
            string[] values = parmString.Split(parmsepch);
            if (values.Length > 0)
            {
                e_Text = Uri.UnescapeDataString(values[0]);
            }

            if (values.Length > 1)
            {
                e_Font_Size.FromString(values[1]);
            }

            if (values.Length > 2)
            {
                RectangleMovement rm;
                // If the name does not parse, rm keeps the enum's zero value, which is then
                // assigned.
                Enum.TryParse(values[2], out rm);
                e_Movement = rm;
            }

            if (values.Length > 3)
            {
                e_Position_Offset.FromString(values[3]);
            }

            if (values.Length > 4)
            {
                e_PeekABoo_Hold_Time.FromString(values[4]);
            }

            if (values.Length > 5)
            {
                e_Bounce.FromString(values[5]);
            }

            if (values.Length > 6)
            {
                e_Speed.FromString(values[6]);
            }
            
            if (values.Length > 7)
            {
                // Convert.ToBoolean accepts only "True"/"False" (any case) and throws on anything
                // else.
                e_Repeat = Convert.ToBoolean(values[7]);
            }
        }

        public override void ImportParms(string programNameVersion, System.Collections.Generic.Dictionary<string, string> dicParms)
        {
            if (programNameVersion == ImportXlights3)
            {
                string valstr;
                if (dicParms.TryGetValue("TEXTCTRL_Text_Line1", out valstr))
                {
                    e_Text = valstr;
                }

                if (dicParms.TryGetValue("SLIDER_Speed", out valstr))
                {
                    // Rescales the imported slider to this range: 20 becomes 20*5/2 = 50, 3
                    // becomes 7 after integer division, and results above 50 are clamped by
                    // SetLockedValue.
                    e_Speed.SetLockedValue(Convert.ToInt32(valstr) * 5 / 2);
                }

                if (dicParms.TryGetValue("SLIDER_Text_Position1", out valstr))
                {
                    // Shifts a 0..100 position to the -50..50 offset range, so 50 becomes 0
                    // (centred).
                    e_Position_Offset.SetLockedValue(Convert.ToInt32(valstr) - 50);
                }

                // Like the keys above, an absent direction leaves the movement as it was.
                if (dicParms.TryGetValue("CHOICE_Text_Dir1", out valstr))
                switch (valstr)
                {
                    case "left": e_Movement = RectangleMovement.left; break;
                    case "right": e_Movement = RectangleMovement.right; break;
                    case "up": e_Movement = RectangleMovement.up; break;
                    case "down": e_Movement = RectangleMovement.down; break;
                    case "up-left": e_Movement = RectangleMovement.up_left; break;
                    case "down-left": e_Movement = RectangleMovement.down_left; break;
                    case "up-right": e_Movement = RectangleMovement.up_right; break;
                    case "down-right": e_Movement = RectangleMovement.down_right; break;
                    // The wavy choice has no direct movement here, so it becomes leftward movement
                    // with a bounce of 50.
                    case "wavey L-R/up-down":
                        e_Movement = RectangleMovement.left;
                        e_Bounce.SetLockedValue(50);
                        break;
                    default: e_Movement = RectangleMovement.none; break;
                }
            }
        }

        public override void ResetParms()
        {
            e_Text = String.Empty;
            e_Font_Size.SetLockedValue(50);
            e_Movement = RectangleMovement.none;
            e_Position_Offset.SetLockedValue(0);
            e_PeekABoo_Hold_Time.SetLockedValue(10);
            e_Bounce.SetLockedValue(0);
            e_Speed.SetLockedValue(12);
            e_Repeat = true;
            // Forces the next Render to rebuild the bitmap even if text and size match the cache.
            lastFontSize = -1;
        }

        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                resetLocation = true;
                lastText = String.Empty;
            }
        }
        
        public override int MaxColorsUsed
        {
            // Text is drawn in white from the stylesheet, so no palette colours are consumed.
            get { return 0; }
        }

        public override void Render()
        {
            buffer.Clear();
            if (String.IsNullOrEmpty(e_Text))
            {
                return;
            }

            // Font size can ramp over time, so a changing size makes the bitmap rebuild on each
            // frame where the rounded value changes.
            int fontSize = e_Font_Size.GetValue(buffer.TimeRatio);
            
            // render text to correct size bitmap
            if (e_Text != lastText || fontSize != lastFontSize)
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }

                try
                {
                    // Size is a percentage of buffer height with a 7 px floor: 50 on a 20-row
                    // buffer gives 50*20/100 = 10 px, while 0 still gives 7 px.
                    int fontPixelSize = Math.Max(7, (fontSize * buffer.height / 100));
                    // nowrap keeps the text on one line so wide text makes a wide bitmap, and zero
                    // margin keeps it flush with the top-left corner.
                    var css = HtmlRender.ParseStyleSheet("div.PEMAIN,p { margin: 0; white-space: nowrap; font-size: " + fontPixelSize + "px; color:white; }");
                    // SingleBitPerPixelGridFit turns off anti-aliasing so each pixel is fully lit
                    // or dark; the image is copied into a Bitmap because the using block disposes
                    // the original.
                    using (Image image = HtmlRender.RenderToImageGdiPlus("<div class='PEMAIN'>" + e_Text + "</div>", 0, 0, TextRenderingHint.SingleBitPerPixelGridFit, css))
                    {
                        bitmap = new Bitmap(image);
                    }
                }
                catch (Exception)
                {
                    // Any rendering failure shows a fallback word instead; the cache keys are
                    // still updated below, so the failure is not retried until text or size
                    // changes.
                    using (Image image = HtmlRender.RenderToImageGdiPlus("ERROR"))
                    {
                        bitmap = new Bitmap(image);
                    }
                }

                lastText = e_Text;
                lastFontSize = fontSize;
            }

            int speed = e_Speed.GetValue(buffer.TimeRatio);
            int positionOffset = e_Position_Offset.GetValue(buffer.TimeRatio);
            int bounce = e_Bounce.GetValue(buffer.TimeRatio);
            int peekABoo = e_PeekABoo_Hold_Time.GetValue(buffer.TimeRatio);

            // bitmap is set here, either by the rebuild above or by an earlier frame with the same
            // cache key.
            Point offset = CalcRectMovement(bitmap.Size, e_Movement, speed, positionOffset, bounce, peekABoo, ref xOffset, ref yOffset, resetLocation, e_Repeat);
            buffer.LoadBitmapOffset(bitmap, offset.X, offset.Y);
            resetLocation = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the cached GDI+ bitmap when the effect is disposed.
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}

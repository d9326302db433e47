/*
 * Shows an image file on the pixel buffer and moves it each frame through CalcRectMovement. Render
 * reloads the image when the path changes, and on every frame for a numbered sequence (names
 * ending in -1 or 0000), stepping to the next numbered file and wrapping to the first when the
 * next is missing. Multi-frame images advance by per-frame tick counts. The drawable Bitmap is
 * rebuilt only on a frame change, a scale toggle or when absent, either scaled to the buffer or at
 * natural size. Any failure leaves the buffer blank.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using System.Windows.Forms;


namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectPicture : EffectBaseLOR
    {

        /// <summary>
        /// Path of the image; an empty string or a missing file makes Render show a blank buffer.
        /// The Filename property reads and writes this same value.
        /// </summary>
        public string e_Picture_File { get; set; }

        public bool e_Scale_Image { get; set; }

        /// <summary>
        /// Unlike the meteor speed, this range starts at 0.
        /// </summary>
        private IntRange m_Speed = new IntRange(0,50,"Slow","Fast" );
        public IntRange e_Speed { get { return m_Speed; } }

        public EffectBaseClass.RectangleMovement e_Movement { get; set; }

        private IntRange m_Position_Offset = new IntRange(-50, 50, "", "");
        public IntRange e_Position_Offset { get { return m_Position_Offset; } }

        private IntRange m_PeekABoo_Hold_Time = new IntRange(0, 100, "Short", "Long");
        public IntRange e_PeekABoo_Hold_Time { get { return m_PeekABoo_Hold_Time; } }

        private IntRange m_Wiggle= new IntRange(0, 100, "None", "Large");
        public IntRange e_Wiggle { get { return m_Wiggle; } }

        public bool e_Repeat { get; set; }

        /// <summary>
        /// The path is escaped with Uri.EscapeDataString so separator characters in it cannot split
        /// the string; field order must match the indexes String2Parms reads.
        /// </summary>
        public override string Parms2String()
        {
            return Uri.EscapeDataString(e_Picture_File) + parmsep +
                e_Scale_Image.ToString() + parmsep +
                e_Movement.ToString() + parmsep +
                e_Position_Offset.ToString() + parmsep + 
                e_PeekABoo_Hold_Time.ToString() + parmsep +
                e_Wiggle.ToString() + parmsep +
                e_Speed.ToString() + parmsep +
                e_Repeat.ToString();
        }

        public override void String2Parms(string parmString)
        {

            // Reset first, so fields missing from a shorter string keep their defaults.
            ResetParms();

            string[] parms = parmString.Split(parmsepch);

            if (parms.Length >= 1)
            {
                e_Picture_File = Uri.UnescapeDataString(parms[0]);
            }

            if (parms.Length >= 2)
            {
                // Convert.ToBoolean accepts only "True" or "False" (any case) and throws on other
                // text.
                e_Scale_Image = Convert.ToBoolean(parms[1]);
            }

            if (parms.Length >= 3)
            {
                EffectBaseClass.RectangleMovement newMovement;
                // Unparsable text leaves the movement at the enum's zero member.
                Enum.TryParse(parms[2], out newMovement);
                e_Movement = newMovement;
            }
            if (parms.Length >= 4)
            {
                e_Position_Offset.FromString(parms[3]);
            }

            if (parms.Length >= 5)
            {
                e_PeekABoo_Hold_Time.FromString(parms[4]);
            }

            if (parms.Length >= 6)
            {
                e_Wiggle.FromString(parms[5]);
            }

            if (parms.Length >= 7)
            {
                e_Speed.FromString(parms[6]);
            }
            if (parms.Length >= 8)
            {
                e_Repeat = Convert.ToBoolean(parms[7]);
            }
        }

        /// <summary>
        /// Acts only for ImportXlights3. An absent CHOICE_Pictures_Direction leaves the movement as
        /// it was; unknown direction text falls to the default case, no movement.
        /// </summary>
        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            if (programNameVersion == ImportXlights3)
            {

                string parmValue;
                if (dicParms.TryGetValue("TEXTCTRL_Pictures_Filename", out parmValue))
                {
                    e_Picture_File = parmValue;
                }

                if (dicParms.TryGetValue("SLIDER_Speed", out parmValue))
                {
                    // Integer scaling by 2.5: 10 becomes 25, 7 becomes 17.
                    e_Speed.SetLockedValue(Convert.ToInt32(parmValue)*5/2);
                }

                // Scaling is off unless the direction is "scaled", which turns it back on below.
                e_Scale_Image = false;

                if (dicParms.TryGetValue("CHOICE_Pictures_Direction", out parmValue))
                switch (parmValue)
                {
                    case "left":
                        e_Movement = RectangleMovement.left;
                        break;
                    case "right":
                        e_Movement = RectangleMovement.right;
                        break;
                    case "up":
                        e_Movement = RectangleMovement.up;
                        break;
                    case "down":
                        e_Movement = RectangleMovement.down;
                        break;
                    case "up-left":
                        e_Movement = RectangleMovement.up_left;
                        break;
                    case "down-left":
                        e_Movement = RectangleMovement.down_left;
                        break;
                    case "up-right":
                        e_Movement = RectangleMovement.up_right;
                        break;
                    case "down-right":
                        e_Movement = RectangleMovement.down_right;
                        break;
                    case "peekaboo":
                        e_Movement = RectangleMovement.peekaboo_bottom;
                        break;
                    case "peekaboo 90":
                        e_Movement = RectangleMovement.peekaboo_left ;
                        break;
                    case "peekaboo 180":
                        e_Movement = RectangleMovement.peekaboo_top;
                        break;
                    case "peekaboo 270":
                        e_Movement = RectangleMovement.peekaboo_right;
                        break;
                    // This choice is imported as no movement with a wiggle of 10.
                    case "flag wave":
                        e_Movement = RectangleMovement.none;
                        e_Wiggle.SetLockedValue(10);
                        break;
                    case "scaled":
                        e_Movement = RectangleMovement.none;
                        e_Scale_Image = true;
                        break;
                    default:
                        e_Movement = RectangleMovement.none;
                        break;
                }
            }
        }


        /// <summary>
        /// Defaults: no file, scaled to the buffer, stationary, repeat on.
        /// </summary>
        public override void ResetParms()
        {
            e_Picture_File = string.Empty;
            e_Scale_Image = true;
            e_Movement = RectangleMovement.none;
            e_Position_Offset.SetLockedValue(0);
            e_PeekABoo_Hold_Time.SetLockedValue(10);
            e_Wiggle.SetLockedValue(0);
            e_Speed.SetLockedValue(12);
            e_Repeat = true;
        }

        public override void ResetState(bool newEffect)
        {
            if ( newEffect) 
            {
                // resetLocation restarts the movement in CalcRectMovement on the next frame, and
                // the empty LastFileName forces the image to reload.
                resetLocation = true;
                LastFileName = String.Empty;
            }
        }

        public override int MaxColorsUsed
        {
            get
            {
                return 0;
            }
        }
 

        public override string Filename
        {
            get
            {
                return e_Picture_File;
            }
            set
            {
                e_Picture_File = value;
            }
        }


        public override void Render()
        {
            buffer.Clear(); //do this regardless to show blank effect if there's a problem
            if (e_Picture_File.Length == 0)
            {
                return;
            }

            if (!File.Exists(e_Picture_File))
            {
                return;
            }

            try
            {

                // True when the path differs from the one last loaded, including the first frame
                // after ResetState.
                bool pathChanged = e_Picture_File != LastFileName;

                // Sequences take this branch every frame so the numbered file can advance.
                if (pathChanged || IsFileSequence || image == null)
                {
                    String actualFile = e_Picture_File;
                    // Set again below only for a numbered name, so a new path ends the sequence.
                    IsFileSequence = false;

                    int posDot = e_Picture_File.LastIndexOf(".");

                    // posDot > 0 requires a dot that is not the first character; a name without
                    // one is loaded as given.
                    if ( posDot > 0 )
                    {
                        String extension = e_Picture_File.Substring(posDot);
                        String fnNoDot = e_Picture_File.Substring(0,posDot);

                        // "pic-1.png" drops its final character to "pic-" and appends the number:
                        // a new path loads "pic-1.png", later frames "pic-2.png", "pic-3.png", and
                        // so on. A missing next file falls back to "pic-1.png" and the count
                        // restarts at 1.
                        if ( fnNoDot.EndsWith("-1"))
                        {
                            IsFileSequence = true;
                            FileSequenceNum = pathChanged ? 1 : FileSequenceNum+1;
                            actualFile = fnNoDot.Substring(0, fnNoDot.Length - 1) + FileSequenceNum.ToString() + extension;   
                            if ( !File.Exists(actualFile ))
                            {
                                actualFile = e_Picture_File;
                                FileSequenceNum = 1;
                            }
                        }
                        else if ( fnNoDot.EndsWith("0000"))
                        {
                            IsFileSequence = true;
                            FileSequenceNum = pathChanged ? 0 : FileSequenceNum+1;
                            actualFile = fnNoDot.Substring(0, fnNoDot.Length - 4) + FileSequenceNum.ToString("0000") + extension;   
                            if ( !File.Exists(actualFile ))
                            {
                                actualFile = e_Picture_File;
                                FileSequenceNum = 0;
                            }
                        }
                    }
                    // The old image and bitmap are disposed before loading so GDI+ resources are
                    // freed each time a file is replaced.
                    if ( image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }
                    // Image.FromFile keeps the file open until the Image is disposed.
                    image = Image.FromFile(actualFile);
                    LastFileName = e_Picture_File;

                    // Frames are counted in the first dimension the image lists.
                    FrameDimension dimension = new FrameDimension(image.FrameDimensionsList[0]);

                    // Get the number of frames in the selected dimension
                    FrameCount = image.GetFrameCount(dimension);

                    FrameDelay.Clear();

                    // For multi-frame images, the property item's value is read as one 4-byte
                    // integer per frame and divided by 5 to get render ticks per frame: a stored
                    // 10 gives 2 ticks.
                    if (FrameCount > 1)
                    {
                        PropertyItem property = image.GetPropertyItem(0x5100);

                        for (int i = 0; i < FrameCount; i++)
                        {
                            FrameDelay.Add(BitConverter.ToInt32(property.Value, i * 4) / 5);
                        }
                    }
                    else
                    {
                        // A single frame has delay 0 and is never advanced.
                        FrameDelay.Add(0);
                    }

                    FrameTicks = 0;
                    CurrentFrame = 0;
                }

                // Rebuilds the bitmap when the scale setting changed, when an animated image's
                // current frame has used up its ticks, or when there is no bitmap. Since && binds
                // tighter than ||, the tick test applies only when FrameCount > 1.
                if (LastScaleImage != e_Scale_Image || (FrameCount > 1 && FrameTicks >= FrameDelay[CurrentFrame] || bitmap == null))
                {
                    if (FrameCount > 1)
                    {
                        int newFrame = CurrentFrame + 1;

                        // Wraps to the first frame after the last.
                        if (newFrame >= FrameCount)
                        {
                            newFrame = 0;
                        }

                        image.SelectActiveFrame(FrameDimension.Time, newFrame);
                        CurrentFrame = newFrame;
                        FrameTicks = 0;
                    }

                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }


                    if (e_Scale_Image)
                    {
                        // Stretched to exactly the buffer size; otherwise the image keeps its own
                        // pixel size, and the movement offsets place it.
                        bitmap = new Bitmap(image, buffer.width, buffer.height);
                    }
                    else
                    {
                        bitmap = new Bitmap(image);
                    }
                    LastScaleImage = e_Scale_Image;
                }

                // Counts frames shown since the last frame change; compared with
                // FrameDelay[CurrentFrame] on the next call.
                FrameTicks++;


             

                int effectSpeed = e_Speed.GetValue(buffer.TimeRatio);
                int posOffset = e_Position_Offset.GetValue(buffer.TimeRatio);
                int wiggle = e_Wiggle.GetValue(buffer.TimeRatio);
                int holdTime = e_PeekABoo_Hold_Time.GetValue(buffer.TimeRatio);
         
                // xOffset and yOffset are passed by ref so the position persists from frame to
                // frame; resetLocation is true only on the first render after ResetState(true).
                Point p = CalcRectMovement(bitmap.Size, e_Movement, effectSpeed, posOffset, wiggle, holdTime, ref xOffset, ref yOffset, resetLocation, e_Repeat);

                // The returned point is where the bitmap is placed on the buffer.
                buffer.LoadBitmapOffset(bitmap, p.X, p.Y);

                // Cleared only after a successful frame, so a failed render keeps the restart
                // request for the next call.
                resetLocation = false;
            }
            catch (Exception)
            {
            }
        }

        int FrameCount = 1;
        Image image = null;
        List<int> FrameDelay = new List<int>();
        string LastFileName = string.Empty;
        /// <summary>
        /// Advanced by one per frame once a sequence name is detected, restarting at 1 or 0 for a
        /// new path.
        /// </summary>
        int FileSequenceNum = -1;

        bool LastScaleImage = false;
        Bitmap bitmap = null;

        bool resetLocation = true;
        int CurrentFrame = 0;
        int FrameTicks = 0;
        bool IsFileSequence = false;

        /// <summary>
        /// Current movement offsets, updated through CalcRectMovement.
        /// </summary>
        double xOffset = 0;
        double yOffset = 0;


        /// <summary>
        /// Frees the bitmap and the image, which holds the source file open, before the base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}

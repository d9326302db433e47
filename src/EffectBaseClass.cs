/*
 * Provides the shared base for pixel effects. Subclasses supply rendering and parameter
 * serialization. The base builds an editing panel by reflecting over public instance properties
 * whose names start with e_, and it moves a rectangle across the effect buffer one call per frame.
 * Each generated control is wired both ways: edits write back through reflection, and handlers
 * added to PropertiesUpdated read the property back. So OnPropertiesUpdated must be raised after
 * parameters change, or the controls keep stale or empty values. CalcRectMovement keeps its wobble
 * phase, last direction and peek state in instance fields between calls and reads the buffer size,
 * so buffer must be set before it runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
  /// <summary>
  /// Subclasses implement Render and the parameter methods; the base holds the buffer, the
  /// generated editing panel and the rectangle motion state.
  /// </summary>
  public abstract class EffectBaseClass : IDisposable
  {
    /// <summary>
    /// Fixed frame interval; TimerCSec is derived from it.
    /// </summary>
    public static uint TimerMilliseconds
    {
      get { return 50; }
    }

    /// <summary>
    /// Interval in hundredths of a second, using integer division: 50 / 10 gives 5.
    /// </summary>
    public static int TimerCSec
    {
      get {return (int)TimerMilliseconds / 10;}
    }

    protected EffectBaseClass()
    {
    }

    /// <summary>
    /// Read by CalcRectMovement for the buffer width and height, and set to null by Dispose(true).
    /// </summary>
    public EffectBufferClass buffer;               // render the effect onto the buffer

    public abstract void Render();

    public abstract string Parms2String();         // serialize the effect's parameters
    public abstract void String2Parms(string parmString);
    public abstract void ResetParms();

    public abstract void ResetState(bool newEffect);

    public abstract string Author();

    private bool disposed = false;

    /// <summary>
    /// Dispose(true) drops the buffer reference; a second call finds disposed already set and does
    /// nothing more.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        if (disposing)
        {
          // Cleanup
          buffer = null;
        }
      }
      // Set outside the disposing check, so a Dispose(false) call also marks the object as
      // disposed.
      disposed = true;
    }

    public virtual int RecommendedThumbnailFrame
    {
      get
      {
        return 0;
      }
    }

    public virtual int MaxColorsUsed { get { return 6; } }

    /// <summary>
    /// CalcRectMovement divides speed by this, so a speed of 50 gives a time factor of exactly 1.
    /// </summary>
    public const int speedMax = 50;
    public enum RepeatMode
    {
      repeat_at_speed,
      once_at_speed,
      once_fit_to_duration,
    }

    public enum RectangleMovement
    {
      none,
      left,
      right,
      up,
      down,
      up_left,
      down_left,
      up_right,
      down_right,
      peekaboo_bottom,
      peekaboo_left,
      peekaboo_top,
      peekaboo_right
    }

    protected static string parmsep = ",";
    /// <summary>
    /// The same separator in two forms: a string for joining and a char array for String.Split.
    /// </summary>
    protected static char[] parmsepch = { ',' };

    // Random number generator - has many handy methods
    protected System.Random random
    {
      // Nothing is stored in the effect; each access returns whatever
      // RandomProvider.GetThreadRandom supplies.
      get
      {
        return RandomProvider.GetThreadRandom();
      }
    }

    /// <summary>
    /// AddEffectControls adds one handler per generated control, and each handler reloads that
    /// control from its property.
    /// </summary>
    public event EventHandler PropertiesUpdated;

    /// <summary>
    /// Raise this after parameters are loaded or reset; otherwise the generated controls do not
    /// show the new values. The null check covers the case where no panel has been built.
    /// </summary>
    public virtual void OnPropertiesUpdated(EventArgs e)
    {
      if (PropertiesUpdated != null)
        PropertiesUpdated(this, e);
    }

    /// <summary>
    /// Filled on the first e_Font_Name property and then reused by later panels built on the same
    /// instance.
    /// </summary>
    List<string> FontList = new List<string>();

    void PopulateFontList()
    {
      FontList.Clear();

      foreach(var font in System.Drawing.FontFamily.Families)
        FontList.Add(font.Name);
    }

    /// <summary>
    /// The default does nothing; effects that can import parameters override it.
    /// </summary>
    public virtual void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
    {
    }

    public const string ImportXlights3 = "xLights3";
    public const string ImportXlights4 = "xLights4";
    public const string ImportVixen3 = "Vixen3";

    public virtual string Filename { get; set; }

    /// <summary>
    /// Builds a two-column table, with a caption in the first column and an editor in the second,
    /// and appends it to parent. It returns the table height. Only public instance properties
    /// prefixed e_ get a row. A property whose type matches none of the cases below gets a caption
    /// and no editor. Controls other than the range slider stay empty until PropertiesUpdated is
    /// raised.
    /// </summary>
    public int AddEffectControls(ScrollableControl parent)
    {
      var table = new TableLayoutPanel();
      // Layout stays suspended while controls are added and is resumed once at the end.
      table.SuspendLayout();
      table.ColumnCount = 2;
      table.ColumnStyles.Add(new ColumnStyle());
      // The default ColumnStyle is AutoSize, so the caption column fits its widest label and the
      // editor column takes the rest.
      table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      table.Dock = DockStyle.Top;
      // New rows are added as each pair of cells fills.
      table.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
      table.AutoScroll = true;
      table.AutoSize = true;

      // Rows follow the order in which reflection returns the properties; .NET does not promise
      // declaration order.
      foreach (var prop in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
      {
        if (prop.Name.StartsWith(@"e_"))
        {
          // A fresh local for each iteration, so every closure below captures its own property.
          // Before C# 5 the foreach variable is one variable shared by all iterations.
          var EffectProp = prop;

          // just for legibility in the next few statements
          var capname = EffectProp.Name.Substring(2).Replace("_", " ");

          // A boolean gets a single checkbox across both columns, with the caption as its text;
          // for example, e_Fade_In is captioned Fade In.
          if (EffectProp.PropertyType == typeof(bool))
          {
            var cb = new CheckBox();
            cb.Text = capname;
            // Setting Checked to a different value raises CheckedChanged, which writes the same
            // value back to the property.
            PropertiesUpdated += delegate
            {
              cb.Checked = Convert.ToBoolean(EffectProp.GetValue(this, null));
            };
            cb.CheckedChanged += delegate(object o, EventArgs e)
            {
              EffectProp.SetValue(this, cb.Checked, null);
            };

            table.Controls.Add(cb);
            table.SetColumnSpan(cb, 2);
          }
          else if (EffectProp.Name == "e_Picture_File")
          {
            // Picture files get a button and a read-only path box, so the path changes only
            // through the dialog.
            var btn = new Button();
            btn.Text = "Choose Picture File";
            table.Controls.Add(btn);
            table.SetColumnSpan(btn, 2);

            var tb = new TextBox();
            tb.ReadOnly = true;
            table.Controls.Add(tb);
            table.SetColumnSpan(tb, 2);
            tb.Dock = DockStyle.Top;

            PropertiesUpdated += delegate
            {
              tb.Text = EffectProp.GetValue(this, null).ToString();
            };

            btn.Click += delegate
            {
              OpenFileDialog ofd = new OpenFileDialog();
              ofd.Filter = @"Picture Files (*.jpg, *.png, *.bmp, *.gif, *.tiff)|*.jpg;*.png;*.bmp;*.gif;*.tiff";

              if (ofd.ShowDialog() == DialogResult.OK)
              {
                // If the dialog is cancelled, both the box and the property keep their old values.
                tb.Text = ofd.FileName;
                EffectProp.SetValue(this, ofd.FileName, null);
              }
            };
          }
          else if (EffectProp.Name == "e_Movie_File")
          {
            var btn = new Button();
            btn.Text = "Choose Movie File";
            table.Controls.Add(btn);
            table.SetColumnSpan(btn, 2);

            var tb = new TextBox();
            tb.ReadOnly = true;
            table.Controls.Add(tb);
            table.SetColumnSpan(tb, 2);
            tb.Dock = DockStyle.Top;

            PropertiesUpdated += delegate
            {
              tb.Text = EffectProp.GetValue(this, null).ToString();
            };

            btn.Click += delegate
            {
              OpenFileDialog ofd = new OpenFileDialog();
              ofd.Filter = @"Movie Files (*.avi)|*.avi";

              if (ofd.ShowDialog() == DialogResult.OK)
              {
                // The chosen AVI is opened with RiffLib first. The path is stored only when the
                // reader reports no error message; otherwise the message is shown and the property
                // is left unchanged.
                RiffLib.AviReader ar = new RiffLib.AviReader(ofd.FileName);
                if (String.IsNullOrEmpty(ar.LastErrorMessage))
                {
                  tb.Text = ofd.FileName;
                  EffectProp.SetValue(this, ofd.FileName, null);
                }
                else
                  MessageBox.Show(ar.LastErrorMessage, "AVI Movie Error");
                // The reader is closed on both the success and the error path.
                ar.Close();
                ar = null;
              }
            };
          }
          else if (EffectProp.Name == "e_Text")
          {
            // e_Text is edited as HTML; every BodyChanged stores the editor's whole HTML in the
            // property.
            var htmlEditor = new HTMLWYSIWYG.htmlwysiwyg();
            htmlEditor.Height = 120;
            htmlEditor.ShowFontSizeButton = false;
            htmlEditor.ShowIndentButton = false;
            htmlEditor.ShowOutdentButton = false;
            htmlEditor.ShowNewButton = false;
            htmlEditor.ShowPrintButton = false;
            htmlEditor.ShowJustifyButton = false;
            htmlEditor.ShowSeparators = false;
            htmlEditor.BodyChanged += delegate
            {
              EffectProp.SetValue(this, htmlEditor.getHTML(), null);
            };

            PropertiesUpdated += delegate
            {
              htmlEditor.setHTML(EffectProp.GetValue(this, null).ToString());
            };

            table.Controls.Add(htmlEditor);
            table.SetColumnSpan(htmlEditor, 2);
          }
          else
          {
            // Every remaining type puts this caption in the first column, and any editor added
            // below goes in the second.
            var label = new Label();
            label.Text = capname;
            label.AutoSize = true;
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Margin = new Padding(1, 5, 3, 2);

            table.Controls.Add(label);

            if (EffectProp.PropertyType.IsEnum)
            {
              var combo = new ComboBox();
              combo.DropDownStyle = ComboBoxStyle.DropDownList;
              // The selected index is used as the enum value in both directions. This matches only
              // enums numbered 0, 1, 2 and so on without gaps, as RepeatMode and RectangleMovement
              // are.
              combo.Items.AddRange(Enum.GetNames(EffectProp.PropertyType));
              PropertiesUpdated += delegate
              {
                combo.SelectedIndex = Convert.ToInt32(EffectProp.GetValue(this, null));
              };
              combo.SelectedValueChanged += delegate
              {
                EffectProp.SetValue(this, combo.SelectedIndex, null);
              };

              // hack to make the dropdowns big enough for their contents
              SetDropDownWidth(combo);

              table.Controls.Add(combo);
            }
            else if (EffectProp.Name == "e_Font_Name")
            {
              // The installed font names are read only once per instance.
              if (FontList.Count == 0)
                PopulateFontList();

              var combo = new ComboBox();
              combo.DropDownStyle = ComboBoxStyle.DropDownList;

              combo.Items.AddRange(FontList.ToArray());
              PropertiesUpdated += delegate
              {
                combo.SelectedItem = EffectProp.GetValue(this, null).ToString();
              };
              combo.SelectedValueChanged += delegate
              {
                EffectProp.SetValue(this, combo.SelectedItem.ToString(), null);
              };

              // hack to make the dropdowns big enough for their contents
              SetDropDownWidth(combo);

              table.Controls.Add(combo);
            }
            else if (EffectProp.PropertyType == typeof(decimal))
            {
              // Values run from 0 up to NumericUpDown's default maximum of 100 and are shown with
              // its default of no decimal places.
              var numctl = new NumericUpDown();
              numctl.Minimum = 0M;

              PropertiesUpdated += delegate
              {
                numctl.Value = Convert.ToDecimal(EffectProp.GetValue(this, null));
              };
              numctl.ValueChanged += delegate
              {
                EffectProp.SetValue(this, numctl.Value, null);
              };

              table.Controls.Add(numctl);
            }

            // a range slider spans two rows
            else if (EffectProp.PropertyType == typeof(IntRange))
            {
              // The range is read once and captured by both handlers below. This type has no
              // SetValue call: slider edits reach the effect only through range.Update.
              var range = (IntRange)EffectProp.GetValue(this, null);

              var slider = new StartStopSlider();
              slider.Init(range);
              slider.Height = 35;

              var labelValue = new Label();
              labelValue.ForeColor = Color.Blue;
              // The blue label shows the slider's own text form of the current start and stop.
              labelValue.Text = slider.ToString();
              labelValue.Margin = new Padding(8, 0, 0, 3);
              labelValue.AutoSize = true;

              PropertiesUpdated += delegate
              {
                slider.Update(range);
                labelValue.Text = slider.ToString();
              };

              slider.ValueChanged += delegate
              {
                range.Update(slider);
                labelValue.Text = slider.ToString();
              };

              table.Controls.Add(slider);
              table.Controls.Add(labelValue);
              table.SetRowSpan(slider, 2);

              slider.Dock = DockStyle.Top;
            }
          }
        }
      }

      parent.Controls.Add(table);

      // ResumeLayout(false) lifts the suspension without carrying out pending layout, so the
      // returned Height is whatever the table reports at that point.
      table.ResumeLayout(false);

      return table.Height;
    }

    /// <summary>
    /// Widens the combo to its widest item text, measured with TextRenderer in the combo's font. It
    /// never narrows below the current width. It adds the system scroll bar width when the list
    /// holds more items than MaxDropDownItems.
    /// </summary>
    void SetDropDownWidth(ComboBox myCombo)
    {
      int width = myCombo.Width;
      foreach (object s in myCombo.Items)
      {
        int newWidth = TextRenderer.MeasureText(myCombo.GetItemText(s), myCombo.Font).Width;
        if (newWidth > width)
          width = newWidth;
      }
      if (myCombo.Items.Count > myCombo.MaxDropDownItems)
      {
        width = width + SystemInformation.VerticalScrollBarWidth;
      }
      myCombo.Width = width;
    }

    #region Rectangle Animation Support

    /// <summary>
    /// Peekaboo cycle: start goes straight to revealing, then shown, then hiding. With repeat,
    /// hiding leads to hidden, which waits before revealing again; without repeat, hiding ends in
    /// done.
    /// </summary>
    enum PeekState
    {
      start,
      hidden,
      revealing,
      shown,
      hiding,
      done
    }

    Size LastRectSize = new Size(-1, -1);
    /// <summary>
    /// Compared on each call to detect a change of direction. Its default is none, so a first call
    /// with none does not count as a change.
    /// </summary>
    RectangleMovement LastMovement;
    /// <summary>
    /// Phase in radians of the sine wobble applied across the direction of travel.
    /// </summary>
    double WiggleAngle;

    /// <summary>
    /// Each state change restarts the tick count, so hold times are measured from the moment a
    /// state is entered.
    /// </summary>
    void SetPeekState(PeekState newState)
    {
      peekState = newState;
      peekabooTicks = 0;
    }

    /// <summary>
    /// Ticks count calls to CalcRectMovement, so the hold time is a number of calls, not
    /// milliseconds.
    /// </summary>
    void CheckPeekTicks(PeekState nextState, int PeekABoo_Hold_Time)
    {
      if (peekabooTicks >= PeekABoo_Hold_Time)
        SetPeekState(nextState);
    }

    PeekState peekState = PeekState.start;
    int peekabooTicks = 0;

    /// <summary>
    /// Returns the top-left point for a rectangle of the given size. xOffset and yOffset hold the
    /// travel position between calls and are advanced in place. The wobble and the position offset
    /// are added only to the returned point, never to the stored offsets.
    /// </summary>
    protected Point CalcRectMovement(Size size,
                           RectangleMovement move,
                           int speed,
                           int position,
                           int bounce,
                           int PeekABoo_Hold_Time,
                           ref double xOffset,
                           ref double yOffset,
                           bool resetLocation = false,
                           bool repeat = true)
    {
      double yheight = buffer.height;
      double xwidth = buffer.width;

      // The span of one pass. For crossing moves it is the buffer dimension plus the rectangle
      // dimension, which takes the rectangle from fully off one edge to fully off the other. Left
      // and right peekaboo slide only the rectangle's own width, and top and bottom peekaboo only
      // its height.
      double xsize = (move == RectangleMovement.peekaboo_left || move == RectangleMovement.peekaboo_right) ? size.Width : xwidth + size.Width;
      double ysize = (move == RectangleMovement.peekaboo_top || move == RectangleMovement.peekaboo_bottom) ? size.Height : yheight + size.Height;

      // Counted before any reset; a reset sets the count back to zero.
      peekabooTicks++;

      // Each axis moves one eighth of its span times speed/50 per call, so one pass takes
      // 400/speed calls. For example, speed 10, buffer width 32 and rectangle width 8 give 0.2 ×
      // 40 / 8 = 1 pixel per call, or 40 calls per crossing.
      double timefactor = (double)speed / speedMax;

      // slow down x: try for x pixels/sec and y pixels/sec
      double xtravel = timefactor * xsize / 8.0;
      double ytravel = timefactor * ysize / 8.0;

      bool directionChanged = move != LastMovement;
      LastMovement = move;

      LastRectSize = size;

      // A change of direction resets the phase, the peek state and the ticks, just as a
      // caller-requested reset does.
      resetLocation |= directionChanged;

      // if the direction changes or the effect restarts, start over
      if (resetLocation)
      {
        WiggleAngle = 0.0;
        peekState = PeekState.start;
        peekabooTicks = 0;
      }
      else
      {
        // The phase advances timefactor × 150 / (bounce + 50) radians per call. At speed 50 it
        // advances 3 radians with bounce 0 and 1 radian with bounce 100, so a larger bounce gives
        // a slower but wider wobble.
        WiggleAngle += timefactor * 150.0 / (bounce + 50.0);
      }

      // With repeat, a finished peek cycle starts over on this call.
      if (repeat)
      {
        if (peekState == PeekState.done)
        {
          peekState = PeekState.start;
        }
      }

      // The offset as a fraction of the buffer: a sine swing of up to bounce/200 around
      // position/100. For example, bounce 50 and position 10 swing between -0.15 and 0.35.
      double offsetFraction = Math.Sin(WiggleAngle) * bounce * (1.0 / 200.0) + (double)position / 100;
      // The centred position on each axis; for example, a buffer width of 32 and a rectangle width
      // of 8 give 12.
      double xStaticPosition = ((double)buffer.width - size.Width) / 2;
      double yStaticPosition = ((double)buffer.height - size.Height) / 2;

      double rectDiagonal = Math.Sqrt((buffer.height * buffer.height) + (buffer.width * buffer.width));

      // Atan2 gives the angle of the buffer's diagonal; adding a quarter turn gives the direction
      // across it, which the diagonal moves use for their wobble.
      double angle = Math.Atan2(buffer.height, buffer.width) + (Math.PI / 2);

      // When this is false, a rectangle that has passed its far edge stays off screen and is no
      // longer moved.
      bool leftRightStayInside = repeat || resetLocation;

      double xadj = 0.0;
      double yadj = 0.0;

      switch (move)
      {
        case RectangleMovement.left:
          // Once fully past the left edge, the rectangle wraps to the right edge. Otherwise it
          // steps left. Its y is re-centred on every call and wobbles by a share of the height.
          if (xOffset < -(size.Width) || resetLocation)
          {
            if (leftRightStayInside)
              xOffset = buffer.width;
          }
          else
            xOffset -= xtravel;
          yOffset = yStaticPosition;
          yadj = (yheight * offsetFraction);
          break;

        case RectangleMovement.right:
          if (xOffset > buffer.width || resetLocation)
          {
            if (leftRightStayInside)
              xOffset = -(size.Width);
          }
          else
            xOffset += xtravel;
          yOffset = yStaticPosition;
          yadj = yheight * offsetFraction;
          break;

        // The vertical moves mirror the horizontal ones: they wrap past the top or bottom edge,
        // stay centred on x and wobble by a share of the width.
        case RectangleMovement.up:
          if (yOffset < -(size.Height) || resetLocation)
          {
            if (repeat || resetLocation)
              yOffset = yheight;
          }
          else
            yOffset -= ytravel;
          xOffset = xStaticPosition;
          xadj = (xwidth * offsetFraction);
          break;

        case RectangleMovement.down:
          if (yOffset > yheight || resetLocation)
          {
            if (repeat || resetLocation)
              yOffset = -(size.Height);
          }
          else
            yOffset += ytravel;
          xOffset = xStaticPosition;
          xadj = (xwidth * offsetFraction);
          break;

        case RectangleMovement.up_left:
          // The pass ends when either axis leaves the buffer, and both restart together from the
          // opposite corner. Each axis covers its own span in the same number of calls, so both
          // edges are reached together.
          if (xOffset < -(size.Width) || yOffset < -(size.Height) || resetLocation)
          {
            if (repeat || resetLocation)
            {
              xOffset = buffer.width;
              yOffset = buffer.height;
            }
          }
          else
          {
            xOffset -= xtravel;
            yOffset -= ytravel;
          }
          // The wobble is applied across the diagonal, scaled by the diagonal length.
          xadj = -rectDiagonal * offsetFraction * Math.Cos(angle);
          yadj = -rectDiagonal * offsetFraction * Math.Sin(angle);
          break;

        case RectangleMovement.up_right:
          if (xOffset > buffer.width || yOffset < -(size.Height) || resetLocation)
          {
            if (repeat || resetLocation)
            {
              xOffset = -(size.Width);
              yOffset = buffer.height;
            }
          }
          else
          {
            xOffset += xtravel;
            yOffset -= ytravel;
          }
          xadj = rectDiagonal * offsetFraction * Math.Cos(angle - (Math.PI / 2));
          yadj = rectDiagonal * offsetFraction * Math.Sin(angle - (Math.PI / 2));
          break;

        case RectangleMovement.down_left:
          if (xOffset < -(size.Width) || yOffset > buffer.height || resetLocation)
          {
            if (repeat || resetLocation)
            {
              xOffset = buffer.width;
              yOffset = -(size.Height);
            }
          }
          else
          {
            xOffset -= xtravel;
            yOffset += ytravel;
          }
          xadj = rectDiagonal * offsetFraction * Math.Cos(angle - (Math.PI / 2));
          yadj = rectDiagonal * offsetFraction * Math.Sin(angle - (Math.PI / 2));
          break;

        case RectangleMovement.down_right:
          if (xOffset > buffer.width || yOffset > buffer.height || resetLocation)
          {
            if (repeat || resetLocation)
            {
              xOffset = -(size.Width);
              yOffset = -(size.Height);
            }
          }
          else
          {
            xOffset += xtravel;
            yOffset += ytravel;
          }
          xadj = -rectDiagonal * offsetFraction * Math.Cos(angle);
          yadj = -rectDiagonal * offsetFraction * Math.Sin(angle);
          break;

        case RectangleMovement.peekaboo_bottom:
          // The rectangle rises from below the bottom edge until its bottom meets the buffer
          // bottom, holds for PeekABoo_Hold_Time calls, sinks back, and with repeat waits the same
          // number of calls hidden. At speed 50 each slide takes 8 calls.
          switch (peekState)
          {
            case PeekState.start:
              yOffset = buffer.height;
              SetPeekState(PeekState.revealing);
              break;
            case PeekState.hidden:
              yOffset = buffer.height;
              CheckPeekTicks(PeekState.revealing, PeekABoo_Hold_Time);
              break;
            case PeekState.revealing:
              yOffset -= ytravel;
              // The position is clamped so the last step cannot overshoot the resting place.
              if (yOffset <= buffer.height - size.Height)
              {
                yOffset = buffer.height - size.Height;
                SetPeekState(PeekState.shown);
              }
              break;
            case PeekState.shown:
              yOffset = buffer.height - size.Height;
              CheckPeekTicks(PeekState.hiding, PeekABoo_Hold_Time);
              break;
            case PeekState.hiding:
              yOffset += ytravel;
              if (yOffset >= buffer.height)
              {
                // Without repeat the cycle ends in done. The offset then stays wherever hiding
                // left it, at or past the edge.
                SetPeekState(repeat ? PeekState.hidden : PeekState.done);
              }
              break;
          }
          xOffset = xStaticPosition;
          xadj = (xwidth * offsetFraction);
          break;

        case RectangleMovement.peekaboo_top:
          // The same cycle from above, with the rectangle resting against the top edge at y = 0.
          switch (peekState)
          {
            case PeekState.start:
              yOffset = -size.Height;
              SetPeekState(PeekState.revealing);
              break;
            case PeekState.hidden:
              yOffset = -size.Height;
              CheckPeekTicks(PeekState.revealing, PeekABoo_Hold_Time);
              break;
            case PeekState.revealing:
              yOffset += ytravel;
              if (yOffset >= 0)
              {
                yOffset = 0;
                SetPeekState(PeekState.shown);
              }
              break;
            case PeekState.shown:
              yOffset = 0;
              CheckPeekTicks(PeekState.hiding, PeekABoo_Hold_Time);
              break;
            case PeekState.hiding:
              yOffset -= ytravel;
              if (yOffset <= -size.Height)
              {
                SetPeekState(repeat ? PeekState.hidden : PeekState.done);
              }
              break;
          }
          xOffset = xStaticPosition;
          xadj = (xwidth * offsetFraction);
          break;

        case RectangleMovement.peekaboo_left:
          // The same cycle from the left edge, resting at x = 0, with a vertical wobble instead of
          // a horizontal one.
          switch (peekState)
          {
            case PeekState.start:
              xOffset = -size.Width;
              SetPeekState(PeekState.revealing);
              break;
            case PeekState.hidden:
              xOffset = -size.Width;
              CheckPeekTicks(PeekState.revealing, PeekABoo_Hold_Time);
              break;
            case PeekState.revealing:
              xOffset += xtravel;
              if (xOffset >= 0)
              {
                xOffset = 0;
                SetPeekState(PeekState.shown);
              }
              break;
            case PeekState.shown:
              xOffset = 0;
              CheckPeekTicks(PeekState.hiding, PeekABoo_Hold_Time);
              break;
            case PeekState.hiding:
              xOffset -= xtravel;
              if (xOffset <= -size.Width)
              {
                SetPeekState(repeat ? PeekState.hidden : PeekState.done);
              }
              break;
          }
          yOffset = yStaticPosition;
          yadj = (yheight * offsetFraction);
          break;

        case RectangleMovement.peekaboo_right:
          // The same cycle from the right edge, resting with its right side at the buffer's right
          // edge.
          switch (peekState)
          {
            case PeekState.start:
              xOffset = buffer.width;
              SetPeekState(PeekState.revealing);
              break;
            case PeekState.hidden:
              xOffset = buffer.width;
              CheckPeekTicks(PeekState.revealing, PeekABoo_Hold_Time);
              break;
            case PeekState.revealing:
              xOffset -= xtravel;
              if (xOffset <= buffer.width - size.Width)
              {
                xOffset = buffer.width - size.Width;
                SetPeekState(PeekState.shown);
              }
              break;
            case PeekState.shown:
              xOffset = buffer.width - size.Width;
              CheckPeekTicks(PeekState.hiding, PeekABoo_Hold_Time);
              break;
            case PeekState.hiding:
              xOffset += xtravel;
              if (xOffset >= buffer.width)
              {
                SetPeekState(repeat ? PeekState.hidden : PeekState.done);
              }
              break;
          }
          yOffset = yStaticPosition;
          yadj = (yheight * offsetFraction);
          break;

        // No movement: the rectangle sits centred and only wobbles vertically.
        default:
          xOffset = xStaticPosition;
          yOffset = yStaticPosition;
          yadj = (yheight * offsetFraction);
          break;
      }

      // Convert.ToInt32 rounds to the nearest whole number, and a halfway value goes to the even
      // neighbour; for example, 2.5 becomes 2 and 3.5 becomes 4.
      var returnValue = new Point(Convert.ToInt32(xOffset + xadj), Convert.ToInt32(yOffset + yadj));
      return returnValue;
    }

    #endregion
  }
}

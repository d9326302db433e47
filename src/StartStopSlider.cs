/*
 * The settings-panel control for an IntRange: a start track bar, an end track bar and a lock
 * checkbox. While locked, the end bar is hidden and follows the start bar. ValueChanged is raised
 * when the user moves either bar or changes the lock, not when Init or Update load a range.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenriVel.PixelEditor.Effects
{
    /// <summary>
    /// Shows one IntRange as two TrackBars; the caller loads it with Init, reloads it with Update
    /// and reads it back with GetValues.
    /// </summary>
    public class StartStopSlider : UserControl
    {
        private TrackBar startBar = new TrackBar();
        private TrackBar endBar = new TrackBar();
        private CheckBox lockBox = new CheckBox();
        private Label startLabel = new Label();
        private Label endLabel = new Label();
        /// <summary>
        /// Set while Init or Update write to the controls, so the change events those writes raise
        /// are not passed on as ValueChanged.
        /// </summary>
        private bool loading = false;

        public event EventHandler ValueChanged;

        public StartStopSlider()
        {
            foreach (TrackBar bar in new TrackBar[] { startBar, endBar })
            {
                bar.AutoSize = false;
                bar.TickStyle = TickStyle.None;
                // Both bars share one handler, so a move of either raises the same ValueChanged.
                bar.ValueChanged += delegate { OnUserChange(); };
            }
            lockBox.Text = "Lock";
            lockBox.AutoSize = true;
            lockBox.CheckedChanged += delegate
            {
                // Hiding the end bar and laying out again lets the start bar take the whole width.
                endBar.Visible = !lockBox.Checked;
                PerformLayout();
                OnUserChange();
            };
            startLabel.AutoSize = true;
            endLabel.AutoSize = true;
            Controls.AddRange(new Control[] { lockBox, startLabel, startBar, endBar, endLabel });
        }

        public bool StartEndLocked
        {
            get { return lockBox.Checked; }
        }

        public void Init(IntRange range)
        {
            loading = true;
            // Minimum and Maximum are set before Update assigns Value, because a TrackBar throws
            // on a value outside its range.
            startBar.Minimum = endBar.Minimum = range.Minimum;
            startBar.Maximum = endBar.Maximum = range.Maximum;
            startLabel.Text = range.StartLabel;
            endLabel.Text = range.EndLabel;
            // loading is cleared here because Update sets and clears it itself.
            loading = false;
            Update(range);
        }

        public void Update(IntRange range)
        {
            loading = true;
            startBar.Value = range.StartValue;
            endBar.Value = range.EndValue;
            lockBox.Checked = range.StartEndLocked;
            // CheckedChanged runs only when Checked actually changes, so Visible is set here too
            // for a range whose lock matches the box already.
            endBar.Visible = !range.StartEndLocked;
            loading = false;
            PerformLayout();
        }

        public void GetValues(out int start, out int end)
        {
            start = startBar.Value;
            // While locked, the end is the start, whatever the hidden end bar holds. Example:
            // start 3, end 8 and locked give 3 and 3.
            end = StartEndLocked ? startBar.Value : endBar.Value;
        }

        public override string ToString()
        {
            int start, end;
            GetValues(out start, out end);
            // Locked gives one number, such as 5; unlocked gives a span such as 2 to 8.
            return StartEndLocked ? start.ToString() : start + " to " + end;
        }

        private void OnUserChange()
        {
            if (!loading && ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int h = ClientSize.Height;
            // Lock box and start label sit at the left and the end label at the right, all centred
            // vertically; the bars split the space between, at least 20 pixels. Example: 200
            // pixels with the end bar shown give 100 and 100, and with it hidden, 200 and 0.
            lockBox.Location = new Point(0, (h - lockBox.Height) / 2);
            startLabel.Location = new Point(lockBox.Right + 2, (h - startLabel.Height) / 2);
            endLabel.Location = new Point(ClientSize.Width - endLabel.Width, (h - endLabel.Height) / 2);
            int left = startLabel.Right + 2;
            int barsWidth = Math.Max(20, endLabel.Left - 2 - left);
            int startWidth = endBar.Visible ? barsWidth / 2 : barsWidth;
            startBar.SetBounds(left, 0, startWidth, h);
            endBar.SetBounds(left + startWidth, 0, barsWidth - startWidth, h);
        }
    }
}

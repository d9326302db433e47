/*
 * Stand-in for the HTMLWYSIWYG editor control, which no package registry here serves. It edits
 * the HTML as plain text in a multi-line box; the Show... settings are kept but there is no
 * toolbar for them to change.
 */
using System;
using System.Windows.Forms;

namespace HTMLWYSIWYG
{
    public class htmlwysiwyg : UserControl
    {
        private TextBox textBox = new TextBox();
        private bool loading = false;

        public event EventHandler BodyChanged;

        public bool ShowFontSizeButton { get; set; }
        public bool ShowIndentButton { get; set; }
        public bool ShowOutdentButton { get; set; }
        public bool ShowNewButton { get; set; }
        public bool ShowPrintButton { get; set; }
        public bool ShowJustifyButton { get; set; }
        public bool ShowSeparators { get; set; }

        public htmlwysiwyg()
        {
            textBox.Multiline = true;
            textBox.ScrollBars = ScrollBars.Vertical;
            textBox.Dock = DockStyle.Fill;
            textBox.TextChanged += delegate
            {
                if (!loading && BodyChanged != null)
                {
                    BodyChanged(this, EventArgs.Empty);
                }
            };
            Controls.Add(textBox);
        }

        public string getHTML()
        {
            return textBox.Text;
        }

        public void setHTML(string html)
        {
            loading = true;
            textBox.Text = html;
            loading = false;
        }
    }
}

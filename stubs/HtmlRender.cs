/*
 * Stand-in for the HtmlRenderer.WinForms library's HtmlRender, which no package registry here
 * serves. It is no HTML layout engine: it removes the tags, decodes the entities and draws the
 * remaining text on one line with GDI+, in the font size (px) and colour of the style sheet, on a
 * black image just large enough for it.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Net;
using System.Text.RegularExpressions;

namespace TheArtOfDev.HtmlRenderer.WinForms
{
    public sealed class CssData
    {
        public float FontSize = 12;
        public Color Color = Color.White;
    }

    public static class HtmlRender
    {
        public static CssData ParseStyleSheet(string css)
        {
            var data = new CssData();
            Match size = Regex.Match(css, @"font-size\s*:\s*([\d.]+)px", RegexOptions.IgnoreCase);
            if (size.Success)
            {
                data.FontSize = Convert.ToSingle(size.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            Match color = Regex.Match(css, @"(?<![\w-])color\s*:\s*([^;}\s]+)", RegexOptions.IgnoreCase);
            if (color.Success)
            {
                data.Color = ColorTranslator.FromHtml(color.Groups[1].Value);
            }
            return data;
        }

        public static Image RenderToImageGdiPlus(string html)
        {
            return RenderToImageGdiPlus(html, 0, 0, TextRenderingHint.AntiAlias, new CssData());
        }

        public static Image RenderToImageGdiPlus(string html, int minWidth, int minHeight, TextRenderingHint textRenderingHint, CssData css)
        {
            string text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(1f, css.FontSize), GraphicsUnit.Pixel))
            {
                SizeF size;
                using (Bitmap measure = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(measure))
                {
                    size = g.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic);
                }
                var image = new Bitmap(Math.Max(Math.Max(1, minWidth), (int)Math.Ceiling(size.Width)),
                    Math.Max(Math.Max(1, minHeight), (int)Math.Ceiling(size.Height)));
                using (Graphics g = Graphics.FromImage(image))
                using (Brush brush = new SolidBrush(css.Color))
                {
                    g.Clear(Color.Black);
                    g.TextRenderingHint = textRenderingHint;
                    g.DrawString(text, font, brush, PointF.Empty, StringFormat.GenericTypographic);
                }
                return image;
            }
        }
    }
}

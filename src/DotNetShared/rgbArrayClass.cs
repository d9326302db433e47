/*
 * A width x height array of pixel colours. Row 0 is the bottom row, so a top-down bitmap is
 * loaded upside down: bitmap row y lands on row height - 1 - y. SetColor expects a point inside
 * the array; the CheckThen... forms skip points that lie outside it.
 */
using System;
using System.Drawing;
using ZenriVel.PixelEditor.Effects;

namespace ZenriVel.DotNetShared
{
    public class rgbArrayClass
    {
        public int width { get; private set; }
        public int height { get; private set; }

        private Color[,] pixels = new Color[0, 0];

        public int NumPixels
        {
            get { return width * height; }
        }

        public double DiagLen
        {
            get { return Math.Sqrt((double)width * width + (double)height * height); }
        }

        public void InitBuffer(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color[newWidth, newHeight];
            Clear();
        }

        public void Clear()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    pixels[x, y] = Color.Black;
                }
            }
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[x, y];
        }

        public void SetColor(int x, int y, Color color)
        {
            pixels[x, y] = color;
        }

        public void SetHSV(int x, int y, HSVValue hsv)
        {
            SetColor(x, y, HSV.HSV2Color(hsv));
        }

        /// <summary>
        /// Full saturation and value; hues past 1 wrap around, so 1.25 is the same as 0.25.
        /// </summary>
        public void SetHue(int x, int y, double hue)
        {
            HSVValue hsv;
            hsv.hue = hue - Math.Floor(hue);
            hsv.saturation = 1.0;
            hsv.value = 1.0;
            SetHSV(x, y, hsv);
        }

        private bool Contains(int x, int y)
        {
            return x >= 0 && x < width && y >= 0 && y < height;
        }

        public void CheckThenSetColor(int x, int y, Color color)
        {
            if (Contains(x, y))
            {
                SetColor(x, y, color);
            }
        }

        public void CheckThenSetHSV(int x, int y, HSVValue hsv)
        {
            if (Contains(x, y))
            {
                SetHSV(x, y, hsv);
            }
        }

        public void LoadBitmap(Bitmap bitmap)
        {
            LoadBitmapOffset(bitmap, 0, 0);
        }

        /// <summary>
        /// Copies the bitmap with its top-left corner at (xOffset, yOffset) counted from the top;
        /// alpha is dropped, so a transparent pixel is stored as its colour without it.
        /// </summary>
        public void LoadBitmapOffset(Bitmap bitmap, int xOffset, int yOffset)
        {
            for (int by = 0; by < bitmap.Height; by++)
            {
                int y = height - 1 - (by + yOffset);
                if (y < 0 || y >= height)
                {
                    continue;
                }
                for (int bx = 0; bx < bitmap.Width; bx++)
                {
                    int x = bx + xOffset;
                    if (x >= 0 && x < width)
                    {
                        Color c = bitmap.GetPixel(bx, by);
                        pixels[x, y] = Color.FromArgb(c.R, c.G, c.B);
                    }
                }
            }
        }
    }
}

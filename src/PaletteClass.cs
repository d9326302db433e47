/*
 * Keeps an ordered list of start and end colour pairs and a list of the indices of the active
 * entries. Effects ask for colours by position among the active entries, getting the start colour
 * or, when StartEndColors is set, a blend toward the end colour by time ratio. Colours are saved
 * as semicolon-separated hex ARGB pairs with an active flag; Palette2String also appends the
 * StartEndColors flag, while the XML attribute holds the colours alone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;

using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
    public class PaletteClass : SharedObjectBase
    {
        /// <summary>
        /// Indices into listColors, kept in the order entries were added.
        /// </summary>
        private List<int> listActiveColors = new List<int>();
        private List<ColorPair> listColors = new List<ColorPair>();

        public PaletteClass()
            : base(null)            // make sure unique id gets set
        {
        }

        public PaletteClass(string newid)
            : base(newid)
        {
        }

        public bool StartEndColors { get; set; }

        public void Clear()
        {
            listActiveColors.Clear();
            listColors.Clear();
        }

        public void AddEntry(Color newStartColor, Color newEndColor, bool active)
        {
            if (active)
            {
                // The index is taken before the add, so it equals the new entry's position.
                listActiveColors.Add(listColors.Count);
            }

            listColors.Add(new ColorPair(newStartColor, newEndColor));
        }

        public int ActiveColorCount
        {
            // GetColor returns White when no entry is active, so index 0 of that one reported
            // colour is white.
            get { return Math.Max(listActiveColors.Count, 1); }  // always show at least one color, even if none selected.
        }

        public int TotalColorCount
        {
            get { return listColors.Count; }
        }

        public Color GetColor(int activeColorIndex, double timeRatio)
        {
            if (0 <= activeColorIndex && activeColorIndex < listActiveColors.Count)
            {
                int index = listActiveColors[activeColorIndex % listActiveColors.Count];
                if (StartEndColors)
                {
                    // timeRatio matters only in this branch; otherwise the start colour is
                    // returned for every time.
                    return ColorUtils.Get2ColorBlend(listColors[index], timeRatio);
                }
                return listColors[index].startColor;
            }
            
            return Color.White;
        }

        public bool GetEntry(int allColorIndex, out Color startColor, out Color endColor, out bool active)
        {
            if (0 <= allColorIndex && allColorIndex < listColors.Count)
            {
                startColor = listColors[allColorIndex].startColor;
                endColor = listColors[allColorIndex].endColor;
                // Active is a membership test on the index list, not a flag stored with the pair.
                active = listActiveColors.Contains(allColorIndex);
                return true;
            }
            
            startColor = Color.Black;
            endColor = Color.Black;
            active = false;
            return false;
        }

        private string Colors2String()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < listColors.Count; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }

                string activeFlag = listActiveColors.Contains(i) ? "1" : "0";
                // Colours are written as hex ARGB, so opaque red becomes "FFFF0000".
                sb.Append(listColors[i].startColor.ToArgb().ToString("X") + "," + listColors[i].endColor.ToArgb().ToString("X") + "," + activeFlag);
            }
            return sb.ToString();
        }

        public string Palette2String()
        {
            return Colors2String() + (StartEndColors ? ";1" : ";0");
        }

        public void String2Palette(string paletteString)
        {
            Clear();
            string[] values = paletteString.Split(';');
            foreach (string color in values)
            {
                // Segments with three fields become entries and a one-field segment sets the flag;
                // other shapes are skipped.
                string[] colors = color.Split(',');
                if (colors.Length == 3)             // start RGB, end RGB, Active
                {
                    // A value such as "FFFF0000" parses as a negative int, which Color.FromArgb
                    // reads back as the same ARGB.
                    AddEntry(Color.FromArgb(Convert.ToInt32(colors[0], 16)),
                        Color.FromArgb(Convert.ToInt32(colors[1], 16)),
                        colors[2].Equals("1"));
                }
                else if (colors.Length == 1)        // most likely a StartEnd flag
                {
                    // An empty palette string splits into a single empty segment and lands here,
                    // turning StartEndColors off.
                    StartEndColors = colors[0].Equals("1");
                }
            }
        }

        public override void WriteXmlCollections(XmlWriter writer)
        {
            string paletteString = Colors2String();
            // StartEndColors is not written here; on read, String2Palette finds no one-field
            // segment and leaves the flag as it was.
            writer.WriteAttributeString("colors", paletteString);
        }

        public override void ReadXmlCollections(XmlReader reader)
        {
            string paletteString = reader.GetAttribute("colors");
            // A missing or empty attribute leaves the current colours in place instead of clearing
            // them.
            if (!String.IsNullOrEmpty(paletteString))
            {
                String2Palette(paletteString);
            }
        }
    }
}

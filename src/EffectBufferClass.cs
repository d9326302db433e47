/*
 * Extends the pixel array with effect timing and a color palette. StartEffect fixes the start and
 * end ticks. Each AbsoluteTick assignment recomputes TimeRatio as progress through that span, and
 * that ratio is passed to the palette whenever a color is read. TimeRatio changes only in the
 * AbsoluteTick setter, so StartEffect and then an AbsoluteTick update must come before colors are
 * read. Random helpers produce numbers in a range and HSV colors.
 */
using System;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
  public class EffectBufferClass : rgbArrayClass
  {
    public EffectBufferClass() { }

    public EffectBufferClass(int newWidth, int newHeight)
    {
      InitBuffer(newWidth, newHeight);
    }

    long m_AbsoluteTick = 0; //!< tick in physical sequence file
    long m_StartTick = 0;    //!< when the current effect started
    long m_EndTick = 0;      //!< when the current effect ends
    double m_TimeRatio = 0.0;//!< from 0.0 to just under 1.0 at the end of the effect

    PaletteClass m_palette = new PaletteClass();

    public long EffectTick
    {
      get
      {
        return m_AbsoluteTick - m_StartTick;
      }
    }

    /// <summary>
    /// Setting this keeps the start tick and moves the end tick.
    /// </summary>
    public long ExpectedTicks
    {
      get
      {
        return m_EndTick - m_StartTick;
      }

      set
      {
        m_EndTick = m_StartTick + value;
      }
    }

    public long StartTick
    {
      get
      {
        return m_StartTick;
      }
    }

    public long AbsoluteTick
    {
      get
      {
        return m_AbsoluteTick;
      }
      // Worked example: with start 100 and end 300, an absolute tick of 150 gives 50 / 200 = 0.25.
      // Ticks past the end are capped at 1.0. A zero duration or a negative tick gives 0.
      set
      {
        m_AbsoluteTick = value;
        var duration = ExpectedTicks;
        m_TimeRatio = (duration > 0 && m_AbsoluteTick >= 0) ? Math.Min(1.0, (double)EffectTick / (double)duration) : 0;
      }
    }

    /// <summary>
    /// A negative endTick keeps the previous duration at the new start; for example, a duration of
    /// 200 and StartEffect(500, -1) give an end of 700. TimeRatio is not recomputed here.
    /// </summary>
    public void StartEffect(long startTick, long endTick)
    {
      if (endTick < 0)
      {
        var duration = ExpectedTicks;

        m_StartTick = startTick;
        m_EndTick = startTick + duration;
      }
      else
      {
        m_StartTick = startTick;
        m_EndTick = endTick;
      }
    }

    public int ColorCount
    {
      get
      {
        return m_palette.ActiveColorCount;
      }
    }

    public void ClearPalette()
    {
      m_palette.Clear();
    }

    public bool StartEndColors
    {
      get
      {
        return m_palette.StartEndColors;
      }
      set
      {
        m_palette.StartEndColors = value;
      }
    }

    public void AddPaletteEntry(System.Drawing.Color newStartColor, System.Drawing.Color newEndColor, bool active)
    {
      m_palette.AddEntry(newStartColor, newEndColor, active);
    }

    public double TimeRatio
    {
      get
      {
        return m_TimeRatio;
      }
    }

    public System.Drawing.Color GetColor(int colorIdx)
    {
      return m_palette.GetColor(colorIdx, m_TimeRatio);
    }

    public HSVValue GetHSV(int colorIdx)
    {
      return HSV.Color2HSV(GetColor(colorIdx));
    }

    /// <summary>
    /// Maps n from 0 to 1 across the active palette colors. With 4 colors and n = 0.5, the
    /// non-circular blend gives 1.5, an even mix of colors 1 and 2. The circular blend gives 2.0,
    /// which is color 2, and its last segment blends back into color 0. Clamping n keeps the index
    /// below the color count.
    /// </summary>
    public System.Drawing.Color GetMultiColorBlend(double n, bool circular)
    {
      var numColors = ColorCount;

      // == 0 means color is black
      if (numColors <= 1)
      {
        return GetColor(0);
      }

      // disallow rollover passing circular colorspace
      if (n >= 1.0)
        n = 0.99999;

      // disallow underrun passing circular colorspace
      if (n < 0.0)
        n = 0;

      // normalize n into segments going from 0 to 1 where each pair of colors gets equal weight
      var normalized = circular ? n * numColors : n * (numColors - 1);

      // calculate the local blend for the color pair we found
      var colorIdx = (int)normalized;

      var color1 = GetColor(colorIdx);
      var color2 = GetColor((colorIdx + 1) % numColors);

      var normAdjust = normalized - colorIdx;

      return ColorUtils.Get2ColorBlend(color1, color2, normAdjust);
    }

    public void SetColorBlend(int x, int y, double n, bool circular)
    {
      SetColor(x, y, GetMultiColorBlend(n, circular));
    }

    /// <summary>
    /// The arguments are ordered first, so either order gives a value from the lower bound up to
    /// but not including the upper one. Equal bounds return that value.
    /// </summary>
    public double RandomRange(double num1, double num2)
    {

      double num;
      double range;
      if (num1 < num2)
      {
        num = num1;
        range = num2;
      }
      else
      {
        num = num2;
        range = num1;
      }

      return RandomProvider.GetThreadRandom().NextDouble() * (range - num) + num;
    }

    /// <summary>
    /// The hue is drawn uniformly from 0 up to 1, with saturation and value both at full.
    /// </summary>
    public HSVValue GetRandomHue()
    {
      HSVValue randomHue;
      randomHue.hue = RandomProvider.GetThreadRandom().NextDouble();
      randomHue.saturation = 1.0;
      randomHue.value = 1.0;
      return randomHue;
    }

    /// <summary>
    /// Hue and saturation are each drawn independently between the two colors' values, and value is
    /// always 1.0.
    /// </summary>
    public HSVValue GetColorInRange(HSVValue hsv1, HSVValue hsv2)
    {
      HSVValue colorhsv;

      colorhsv.hue = RandomRange(hsv1.hue, hsv2.hue);
      colorhsv.saturation = RandomRange(hsv1.saturation, hsv2.saturation);
      colorhsv.value = 1.0;
      return colorhsv;
    }

    public string Palette2String()
    {
      return m_palette.Palette2String();
    }

    public void String2Palette(string paletteString)  { m_palette.String2Palette(paletteString); }


    public bool GetPaletteEntry(int idx, out System.Drawing.Color startColor, out System.Drawing.Color endColor, out bool active)
    {
      return m_palette.GetEntry(idx, out startColor, out endColor, out active);
    }
  }
}

/*
 * Draws a text label on a panel, optionally filled with a background colour, and can size itself
 * to its text. Setters for text, font and wrapping re-measure through CalcAutoSize and invalidate
 * the parent panel so the panel redraws. Measuring needs a parent panel's Graphics, so a label
 * without a parent keeps the bounds it was built with.
 */
using System;
using System.Drawing;

namespace dorlato
{
	public class GfxLabel : GfxControl
	{
    protected string gsText;
    private Color gxForeColor = Color.Black;
    private Color gxBackColor = Color.White;
    protected bool gyAutoSize = true;
    protected bool gyWordWrap = true;
    protected bool gyTransparent = true;
    private Font gxFont;

    /// <summary>
    /// Width and height of -1 mark the size as not yet measured, so CalcAutoSize fills them in.
    /// </summary>
    public GfxLabel(Font fnt, Color foreColor, Color backColor, bool yTransparent, int posX, int posY)
      : this("", fnt, foreColor, backColor, yTransparent, posX, posY, -1, -1)
    {
    }

    public GfxLabel(string sText, Font fnt, Color foreColor, Color backColor, bool yTransparent, int posX, int posY, int width, int height)
    {
      rectBounds.X = posX;
      rectBounds.Y = posY;
      rectBounds.Width = width;
      rectBounds.Height = height;
      gyTransparent = yTransparent;
      gxForeColor = foreColor;
      gxBackColor = backColor;
      gsText = sText;
      // The label keeps its own copy of the font; the caller's font is not kept.
      gxFont = new Font(fnt.Name, fnt.Size, fnt.Style);
    }

    public String Text
    {
      get { return gsText; }
      set
      {
        gsText = value;
        if (gyAutoSize)
          CalcAutoSize();
        if (Visible)
          if (ParentPanel !=null)
            ParentPanel.Invalidate();
      }
    }

    public bool AutoSize
    {
      get { return gyAutoSize; }
      set
      {
        if (value)
        {
          gyAutoSize = true;
          CalcAutoSize();
        }
        else
          gyAutoSize = false;
      }
    }

    public bool Transparent
    {
      get { return gyTransparent; }
      set { gyTransparent = value; }
    }

    public Font Font
    {
      get { return gxFont; }
      set
      {
        // The label disposes the previous font, so a font assigned here belongs to the label and
        // is disposed on the next assignment.
        gxFont.Dispose();
        gxFont = value;
        if (AutoSize)
          CalcAutoSize();
        if (Visible)
          if (ParentPanel != null)
            ParentPanel.Invalidate();
      }
    }

    public bool WordWrap
    {
      get { return gyWordWrap; }
      set
      {
        gyWordWrap = value;
        if (AutoSize)
          CalcAutoSize();
        if (Visible)
          if (ParentPanel != null)
            ParentPanel.Invalidate();
      }
    }

    public Color BackColor
    {
      get { return gxBackColor; }
      set
      {
        gxBackColor = value;
        if (Visible)
          if (ParentPanel != null)
            ParentPanel.Invalidate();
      }
    }

    public Color ForeColor
    {
      get { return gxForeColor; }
      set
      {
        gxForeColor = value;
        if (Visible)
          if (ParentPanel != null)
            ParentPanel.Invalidate();
      }
    }

    /// <summary>
    /// With word wrap, the width is measured only while it is still negative, and the height then
    /// comes from wrapping at that width. Without wrap, the height is measured only when negative,
    /// and the width is always re-measured plus one pixel, so a measured 40.6 becomes 41.
    /// </summary>
    private void CalcAutoSize()
    {
      if (ParentPanel != null)
      {
        Graphics gfx = ParentPanel.CreateGraphics();
        if (gfx != null)
        {
          if (gyWordWrap)
          {
            if (rectBounds.Width < 0)
              rectBounds.Width = (int)gfx.MeasureString(gsText, Font).Width;
            rectBounds.Height = dorlatoUtil.GetTextHeight(gfx, Font, Text, Width);
          }
          else
          {
            if (rectBounds.Height < 0)
              rectBounds.Height = (int)gfx.MeasureString(gsText, Font).Height;
            // The +1 offsets the truncation by the int cast, so the text is less likely to wrap or
            // clip.
            rectBounds.Width = (int)gfx.MeasureString(gsText, Font).Width + 1;
          }
          gfx.Dispose();
        }
      }
    }

    protected override void OnResize()
    {
      if (AutoSize)
        CalcAutoSize();
    }

		public override void Paint(Graphics gfx)
		{
      if (!gyVisible) return;

      Brush brush;
      if (!gyTransparent)
      {
        brush = new SolidBrush(BackColor);
        gfx.FillRectangle(brush, Bounds);
        brush.Dispose();
      }
      brush = new SolidBrush(ForeColor);
			// Drawing into the rectangle lets DrawString wrap and clip the text to the bounds.
			gfx.DrawString(Text, Font, brush, rectBounds);
			brush.Dispose();
		}
	}
}

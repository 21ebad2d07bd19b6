/*
 * Base class for lightweight controls that draw themselves onto a GfxPanel. The panel passes mouse
 * coordinates to HandleMouseDown, HandleMouseMove and HandleMouseUp in that order. These handlers
 * keep the pressed and over-control flags, repaint through Refresh, and raise OnClick when a
 * release lands inside the control after a press inside it. Subclasses supply Paint and may
 * override OnResize and the hit test. Hidden or disabled controls ignore all mouse input.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace dorlato
{
  public abstract class GfxControl
  {
    // events
    public event EventHandler OnClick;

    protected static int gnHiResFactor = dorlatoUtil.HiResFactor;
    protected ImageAttributes attrImage = new ImageAttributes();
    protected Rectangle rectBounds;
    protected bool gyVisible;
    protected bool gyEnabled;
    protected bool gyIsMouseDown;
    protected bool gyIsMouseOverControl;
    protected GfxPanel pnlParent;

    public GfxControl()
    {
      gyVisible = true;
      gyEnabled = true;
      gyIsMouseDown = false;
      gyIsMouseOverControl = false;
      pnlParent = null;
    }

    // Properties
    public GfxPanel ParentPanel
    {
      get { return pnlParent; }
      set { pnlParent = value; }
    }

    public bool IsMouseDown
    {
      get { return gyIsMouseDown; }
      set { gyIsMouseDown = value; }
    }

    public bool Visible
    {
      get { return gyVisible; }
      set { gyVisible = value; }
    }

    public bool Enabled
    {
      get { return gyEnabled; }
      set { gyEnabled = value; }
    }

    public bool IsMouseOverControl
    {
      get { return gyIsMouseOverControl; }
    }

    public int Top
    {
      get { return rectBounds.Top;  }
      set { rectBounds.Y = value; }
    }

    public int Bottom
    {
      get { return Top + Height; }
    }

    public int Left
    {
      get { return rectBounds.Left; }
      set { rectBounds.X = value; }
    }

    public int Right
    {
      get { return Left + Width; }
    }

    public int Width
    {
      get { return rectBounds.Width; }
    }

    public int Height
    {
      get { return rectBounds.Height; }
    }

    public Rectangle Bounds
    {
      // The setter calls OnResize so subclasses can re-measure; the Top and Left setters change
      // the position without calling it.
      get { return new Rectangle(rectBounds.X, rectBounds.Y, rectBounds.Width, rectBounds.Height); }
      set { rectBounds = value; OnResize(); }
    }

    protected virtual void OnResize()
    {
    }

    /// <summary>
    /// Paints at once on a fresh Graphics from the parent panel instead of invalidating it. Nothing
    /// happens before a parent is set or after the panel is disposed.
    /// </summary>
    public void Refresh()
    {
      if (pnlParent != null)
      {
        if (!pnlParent.IsDisposed)
        {
          Graphics gfx = pnlParent.CreateGraphics();
          if (gfx != null)
          {
            Paint(gfx);
            gfx.Dispose();
          }
        }
      }
    }

    public virtual bool IsPointInBounds(int x, int y)
    {
      return rectBounds.Contains(x, y);
    }

    public bool IsPointInBounds(Point pt)
    {
      return IsPointInBounds(pt.X, pt.Y);
    }

    protected void FireOnClick()
    {
      // Handlers receive null instead of EventArgs.
      if (OnClick != null)
        OnClick(this, null);
    }

    // Methods
    public abstract void Paint(Graphics gfx);

    /// <summary>
    /// A press outside the bounds clears any earlier pressed state. The return value tells whether
    /// this control took the press, and only a press it takes causes a repaint.
    /// </summary>
    public virtual bool HandleMouseDown(int x, int y)
    {
      if (gyVisible && gyEnabled)
      {
        gyIsMouseDown = IsPointInBounds(x, y);
        gyIsMouseOverControl = gyIsMouseDown;
        if (gyIsMouseDown)
          Refresh();
        return gyIsMouseDown;
      }
      return false;
    }

    /// <summary>
    /// Tracking happens only while pressed. It repaints and returns true only when the pointer
    /// crosses the edge: moving from inside to outside flips the over flag to false, and the button
    /// shows its normal image.
    /// </summary>
    public virtual bool HandleMouseMove(int x, int y)
    {
      if (gyVisible && gyEnabled)
      {
        if (gyIsMouseDown)
        {
          bool yTemp = IsPointInBounds(x, y);
          bool yRedraw = yTemp != gyIsMouseOverControl;
          gyIsMouseOverControl = yTemp;
          if (yRedraw)
            Refresh();
          return yRedraw;
        }
      }
      return false;
    }

    /// <summary>
    /// The pressed flag is still true while OnClick runs and is cleared afterwards. A release
    /// outside the bounds, or without an earlier press, clears the flag and returns false.
    /// </summary>
    public virtual bool HandleMouseUp(int x, int y)
    {
      if (gyVisible && gyEnabled)
      {
        gyIsMouseOverControl = false;
        if (gyIsMouseDown)
        {
          if (IsPointInBounds(x, y))
          {
            FireOnClick();
            gyIsMouseDown = false;
            // The repaint is skipped once GfxForm.IsTerminated is set.
            if (!GfxForm.IsTerminated)
              Refresh();
            return true;
          }
        }
        gyIsMouseDown = false;
      }
      return false;
    }
  }
}

/*
 * Draws a progress bar incrementally. At the minimum value it draws the border and clears the
 * interior. Above the minimum it fills only the strip between the width already drawn and the new
 * width, so each paint adds to what earlier paints left on screen.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace dorlato
{
    public class GfxProgressBar : GfxControl
    {
        protected Color colProgressBar;
        protected Color colProgressBack;
        protected Color colBorder;

        private int gnMinValue = 0;
        private int gnMaxValue = 0;
        private int gnValue = 0;

        /// <summary>
        /// Pixel width already filled. It is reset to 0 only when Value equals Minimum.
        /// </summary>
        private int gnProgressBarWidth = 0;

        public int Minimum
        {
            get { return gnMinValue; }
            set { gnMinValue = value; }
        }
        public int Maximum
        {
            get { return gnMaxValue; }
            set { gnMaxValue = value; }
        }
        public int Value
        {
            get { return gnValue; }
            set
            {
                gnValue = value;
                Refresh();
            }
        }

        public override void Paint(Graphics gfx)
        {
            if (!gyVisible) return;

            if (Value == Minimum)
            {
                gnProgressBarWidth = 0;
                Pen p = new Pen(colBorder);
                gfx.DrawRectangle(p, rectBounds);
                Brush b = new SolidBrush(colProgressBack);
                gfx.FillRectangle(b, rectBounds.Left + 1, rectBounds.Top + 1,
                    rectBounds.Width - 2, rectBounds.Height - 2);
                b.Dispose();
                p.Dispose();

                return;
            }

            // Value is read as a percentage of the control width, independent of Minimum and
            // Maximum. For example, Value 25 with Width 200 gives 50 pixels.
            int val = (int)System.Math.Round((double)(Value * Width) / 100);
            int wid = val - gnProgressBarWidth;

            Brush bProgress;
            // A value below the drawn width paints nothing, so the bar never shrinks until Value
            // returns to Minimum.
            if (wid > 0)
            {
                bProgress = new SolidBrush(colProgressBar);
                gfx.FillRectangle(bProgress, new Rectangle(Left + 1 + gnProgressBarWidth, Top + 1, wid, Height - 1));
                bProgress.Dispose();
                gnProgressBarWidth += wid;
            }
        }
	}
}

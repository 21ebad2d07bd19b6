/*
 * Draws a bitmap with an optional one-pixel-pen border. Setting the image or the border colour
 * resizes the bounds to fit both. Color.Empty means no border.
 */
using System.Drawing;

namespace dorlato
{
	public class GfxPictureBox : GfxControl
	{
		protected Bitmap img;

		protected Color colBorder;
		protected int gnBorderWidth;

    private void RecalcSize()
    {
      if (img != null)
      {
        if (colBorder == Color.Empty)
        {
          rectBounds.Width = img.Width;
          rectBounds.Height = img.Height;
        }
        else
        {
          // A 100x50 image with a border width of 2 gives 104x54.
          rectBounds.Width = img.Width + 2 * gnBorderWidth;
          rectBounds.Height = img.Height + 2 * gnBorderWidth;
        }
      }
    }

		public Color BorderColor
		{
      get { return colBorder; }
      set { colBorder = value; RecalcSize(); }
    }

		public int BorderWidth
		{
			get {return gnBorderWidth;}
		}

		public Bitmap Image
		{
			get {return img;}
      set { img = value; RecalcSize(); }
    }

		public override void Paint(Graphics gfx)
		{
			if (!gyVisible || img == null) return;

			if (colBorder == Color.Empty)
			{
				gfx.DrawImage(img, rectBounds, 0, 0, rectBounds.Width, rectBounds.Height, GraphicsUnit.Pixel, attrImage);
			}
			else
			{
        // Create pen.
				Pen pen = new Pen(colBorder);
				gfx.DrawRectangle(pen, rectBounds);
				pen.Dispose();
        // The image is drawn at its native size, moved inward by the border width, so it sits
        // inside the frame.
        gfx.DrawImage(img, new Rectangle(rectBounds.X + gnBorderWidth, rectBounds.Y + gnBorderWidth, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attrImage);
			}
		}
	}
}

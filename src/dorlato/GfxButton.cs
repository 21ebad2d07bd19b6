using System.Drawing;
using System.Drawing.Imaging;

namespace dorlato
{
	public class GfxButton : GfxControl
	{
		public Image imgNormal;
    protected Image imgPressed;

		public override void Paint(Graphics gfx)
		{
      if (!gyVisible) return;

      // Blit button
      Image img;
      // The pressed image shows only while the pointer is still over the control. Dragging off
      // shows the normal image again.
      if (gyIsMouseDown && gyIsMouseOverControl)
				img = imgPressed;
			else
				img = imgNormal;
			gfx.DrawImage(new Bitmap(img), rectBounds, 0, 0, rectBounds.Width, rectBounds.Height, GraphicsUnit.Pixel, attrImage);
		}
	}
}

/*
 * Draws a push button from two images. The mouse handlers in GfxControl keep the pressed and
 * over-control flags, and Paint shows the pressed image only while both are set, so dragging off a
 * held button shows the normal image again. The button's size comes from the normal image, and one
 * colour is keyed out as transparent.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace dorlato
{
	public class GfxButton : GfxControl
	{
		public Image imgNormal;
    protected Image imgPressed;

		public GfxButton(Image normal, Image pressed, int posX, int posY, Color colTransparent)
		{
			imgNormal = normal;
			imgPressed = pressed;
			rectBounds = new Rectangle(posX, posY, normal.Width, normal.Height);
			attrImage.SetColorKey(colTransparent, colTransparent);
		}

		public override void Paint(Graphics gfx)
		{
      if (!gyVisible) return;

      // Blit button
      Image img;
      if (gyIsMouseDown && gyIsMouseOverControl)
				img = imgPressed;
			else
				img = imgNormal;
			gfx.DrawImage(img, rectBounds, 0, 0, rectBounds.Width, rectBounds.Height, GraphicsUnit.Pixel, attrImage);
		}
	}
}

/*
 * Draws a button whose caption image sits centred over the face the base class paints first. While
 * the pointer is held down over the button, the caption shifts down and right by gnHiResFactor so
 * it looks pressed.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace dorlato
{
	/*********************************************************************
	 * class GfxButtonImageCaption
	 * GfxButton with a image caption in normal state ***
	 *********************************************************************/
	public class GfxButtonImageCaption : GfxButton
	{
		public GfxButtonImageCaption(Image normal, Image pressed, Image caption, int posX, int posY, Color colTransparent)
			: base(normal, pressed, posX, posY, colTransparent)
		{
			imgCaption = caption;
		}

		public Image CaptionImage
		{
			get { return imgCaption; }
			set
			{
				imgCaption = value;
				Refresh();
			}
		}

		public override void Paint(Graphics gfx)
		{
			if (!gyVisible) return;

			base.Paint(gfx);

			int nOffset = 0;
			// Both conditions must hold, so dragging off the button while the pointer is still
			// down puts the caption back in its resting position.
			if (IsMouseDown && IsMouseOverControl)
				nOffset = gnHiResFactor;

			Rectangle rect = new Rectangle(
				Left + (Width - imgCaption.Width) / 2 + nOffset,
				Top + (Height - imgCaption.Height) / 2 + nOffset,
				imgCaption.Width, imgCaption.Height);

			gfx.DrawImage(imgCaption, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, attrImage);
		}

		private Image imgCaption = null;
	}

}

/*
 * A PictureBox that draws its image stretched over the whole client area, with one key color left
 * transparent. The key color is red unless it is changed through Transparence.
 */
using System.Windows.Forms;
using System.Drawing;

namespace visCrypt
{
	/// <summary>
	/// Summary description for PictureboxEX.
	/// </summary>
	public class PictureboxEX : System.Windows.Forms.PictureBox
	{
		public Color Transparence
		{
			set
			{
				this.clrTransparence = value;
			}
			get
			{
				return this.clrTransparence;
			}

		}

		private System.Drawing.Color clrTransparence = System.Drawing.Color.Red;

		protected override void OnPaint(PaintEventArgs e)
		{
			System.Drawing.Imaging.ImageAttributes imageAttribute = new System.Drawing.Imaging.ImageAttributes();
			// Giving the same color as both the low and the high key makes exactly that one color
			// transparent.
			imageAttribute.SetColorKey(this.clrTransparence, this.clrTransparence);
			if (this.Image != null)
			{
				e.Graphics.DrawImage(this.Image, this.ClientRectangle, 0, 0, this.Image.Width, this.Image.Height, GraphicsUnit.Pixel, imageAttribute);
			}
		}
		public PictureboxEX()
		{
		}

	}
}

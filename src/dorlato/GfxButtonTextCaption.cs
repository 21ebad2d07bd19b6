/*
 * Paints a text caption, with an optional icon, over the base button image. Each property setter
 * stores its value and calls Refresh. The caption and font setters also raise a flag so that the
 * next Paint measures the string again and caches its size for later paints. While the pointer is
 * held over the button, the text and icon shift by the mouse-down offset, and the text uses the
 * pressed colour when one is set.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace dorlato
{
	public enum GfxButtonIconPos
	{
		Left,
		Right
	}

	/*********************************************************************
	 * class GfxButtonTextCaption
	 * GfxButton with a caption in normal state ***
	 *********************************************************************/
	public class GfxButtonTextCaption : GfxButton
	{
		#region Constructor

		/// <summary>
		/// These margins are scaled by the hi-res factor. In the Left layout the icon sits
		/// ICON_MARGIN_LEFT in from the button edge. In the Right layout ICON_MARGIN_RIGHT is the
		/// gap between the icon and the text.
		/// </summary>
		static private int ICON_MARGIN_LEFT  = (16 * gnHiResFactor);
		static private int ICON_MARGIN_RIGHT = (4 * gnHiResFactor);

		/// <summary>
		/// This is the only constructor that sets gnMouseDownOffset and the pressed colour. A
		/// button built with the icon constructor keeps offset 0, so its caption does not move when
		/// pressed.
		/// </summary>
		public GfxButtonTextCaption(Image normal, Image pressed,
			string caption, Font font, Color color, Color colorPressed,
			int posX, int posY, int nMouseDownOffset, Color colTransparent) 
			: this (normal, pressed, null, GfxButtonIconPos.Left, caption, font, color, posX, posY, colTransparent)
		{
			gxColorPressed = colorPressed;
			gnMouseDownOffset = nMouseDownOffset;
		}

		private Color gxColorPressed = Color.Empty;

		public GfxButtonTextCaption(Image normal, Image pressed,
			Image icon, GfxButtonIconPos iconPosition,
			string caption, Font font, Color color, 
			int posX, int posY, Color colTransparent) : base(normal, pressed, posX, posY, colTransparent)
		{
			gsCaption = caption;
			gxFont = font;
			gxColor = color;
			gyMeasureString = true;
			imgIcon = icon;
			gxIconPos = iconPosition;
		}

		#endregion // Constructor

		#region Properties: Caption, Font, TextColor, TextColorPressed, Icon, IconPosition

		public string Caption
		{
			get { return gsCaption; }
			set
			{
				gsCaption = value;
				gyMeasureString = true;
				Refresh();
			}
		}

		public Image Icon
		{
			get { return imgIcon; }
			set
				{
					imgIcon = value;
					Refresh();
				}
		}

		public GfxButtonIconPos IconPosition
		{
			get { return gxIconPos; }
			set
				{
					gxIconPos = value;
					Refresh();
				}
		}

		public Font Font
		{
			get { return gxFont; } 
			set
			{
				gxFont = value;
				gyMeasureString = true;
				Refresh();
			}
		}

		public Color TextColor
		{
			get { return gxColor; } 
			set 
			{
				gxColor = value;
				Refresh();
			}
		}

		public Color TextColorPressed
		{
			get { return gxColorPressed; } 
			set 
			{
				gxColorPressed = value;
				Refresh();
			}
		}
		#endregion

		#region Paint
		public override void Paint(Graphics gfx)
		{
			if (!gyVisible) return;

			base.Paint(gfx);

			int nOffset = 0;
			Brush brushCaption;
			if (IsMouseDown && IsMouseOverControl)
			{
				nOffset = gnMouseDownOffset;
				// Color.Empty means no pressed colour was given, so the normal text colour is used
				// instead.
				if (gxColorPressed != Color.Empty) 
				{
					brushCaption = new SolidBrush(gxColorPressed);
				}
				else 
				{
					brushCaption = new SolidBrush(gxColor);
				}
			}
			else
				brushCaption = new SolidBrush(gxColor);

			// Measuring needs a Graphics object, so it is deferred until the first Paint after the
			// caption or font changes.
			if (gyMeasureString)
			{
				gxTextSize = gfx.MeasureString(gsCaption, gxFont);
				gyMeasureString = false;
			}

			float yPos = Top + (Height - gxTextSize.Height) / 2 + nOffset;
			float xPos;

			if (imgIcon != null) 
			{
				int yIcon = Top + (Height - imgIcon.Height) / 2 + nOffset;
				int xIcon;

				// The icon sits a fixed margin in from the left edge, while the text stays centred
				// over the full width without regard to the icon. For example, with Width 200 and
				// text 60 wide, the text starts at Left+70.
				if (gxIconPos == GfxButtonIconPos.Left) 
				{
					xIcon = Left + ICON_MARGIN_LEFT + nOffset;
					xPos = Left + (Width - gxTextSize.Width) / 2 + nOffset;
				}
				else 
				{
					// The icon, gap and text are centred together as one block, icon first. For
					// example, with Width 200, icon 16, gap 4 and text 60, the block is 80 wide:
					// the icon lands at Left+60 and the text at Left+80. The text width is
					// truncated to an int here.
					int width = imgIcon.Width + ICON_MARGIN_RIGHT + (int)gxTextSize.Width;
					xIcon = Left + (Width - width) / 2 + nOffset;
					xPos = xIcon + imgIcon.Width + ICON_MARGIN_RIGHT;
				}
				gfx.DrawImage(imgIcon, new Rectangle(xIcon, yIcon, imgIcon.Width, imgIcon.Height), 0, 0,
					imgIcon.Width, imgIcon.Height, GraphicsUnit.Pixel, attrImage);
			}
			else 
			{
				xPos = Left + (Width - gxTextSize.Width) / 2 + nOffset;
			}
			
			gfx.DrawString(gsCaption, gxFont, brushCaption, xPos, yPos);
			brushCaption.Dispose();
		}
		#endregion
			
		#region Variables
		private Font gxFont = null;
		private string gsCaption = null;
		private int gnMouseDownOffset = 0;
		private Color gxColor;
		private SizeF gxTextSize;
		private bool gyMeasureString = true;
		private GfxButtonIconPos gxIconPos;
		private Image imgIcon = null;
		#endregion // Variables
	}
}

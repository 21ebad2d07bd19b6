using System;
using System.Drawing;
using System.Windows.Forms;

namespace dorlato
{
	/// <summary>
	/// A button of the PIN pad: shows its image when there is one, and its text. It takes no
	/// focus, so the text box being typed into keeps it.
	/// </summary>
	public class ButtonEx : Control
	{
		private Image imgButton;

		public ButtonEx(Rectangle bounds, Color backColor, string imageName, string text)
		{
			SetStyle(ControlStyles.Selectable, false);
			Bounds = bounds;
			BackColor = backColor;
			Text = text;
			imgButton = dorlatoUtil.LoadImageRes(imageName);
		}

		// the second of two quick taps is a double click, and it is a press of the button too
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (imgButton != null)
				e.Graphics.DrawImage(imgButton, ClientRectangle);
			else
				ControlPaint.DrawButton(e.Graphics, ClientRectangle, ButtonState.Normal);

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;
			Brush brush = new SolidBrush(ForeColor);
			e.Graphics.DrawString(Text, Font, brush, ClientRectangle, sf);
			brush.Dispose();
		}
	}
}

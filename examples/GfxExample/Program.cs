using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using dorlato;

namespace GfxExample
{
	/// <summary>
	/// GfxProgressBar keeps its colours protected: a program gives them in a class of its own.
	/// </summary>
	class ExampleProgressBar : GfxProgressBar
	{
		public ExampleProgressBar(Rectangle rectBounds)
		{
			colProgressBar = Color.SteelBlue;
			colProgressBack = Color.White;
			colBorder = Color.Black;
			Bounds = rectBounds;
			Maximum = 100;
		}
	}

	/// <summary>
	/// A GfxForm with one of each Gfx control: the Step button advances the progress bar and
	/// sets the label, the close button hides the GfxForm.
	/// </summary>
	class Program
	{
		static Bitmap MakeImage(int nWidth, int nHeight, Color col)
		{
			Bitmap bmp = new Bitmap(nWidth, nHeight);
			Graphics gfx = Graphics.FromImage(bmp);
			gfx.Clear(col);
			gfx.DrawRectangle(Pens.Black, 0, 0, nWidth - 1, nHeight - 1);
			gfx.Dispose();
			return bmp;
		}

		[STAThread]
		static void Main()
		{
			Form frm = new Form();
			frm.Text = "GfxExample";
			frm.StartPosition = FormStartPosition.Manual;
			frm.Location = new Point(0, 0);
			frm.ClientSize = new Size(240, 240);

			GfxForm frmGfx = new GfxForm(MakeImage(240, 20, Color.Navy), MakeImage(16, 16, Color.Red),
				MakeImage(16, 16, Color.DarkRed), Color.Magenta, new ImageAttributes(), true);
			frmGfx.Text = "Gfx controls";
			frmGfx.CaptionColor = Color.White;
			frmGfx.BackColor = Color.LightCyan;
			frmGfx.Bounds = new Rectangle(0, 0, 240, 240);

			GfxLabel lblStatus = new GfxLabel("Press Step", frm.Font, Color.Black, Color.White, true, 10, 30, 220, -1);
			GfxButtonTextCaption btnStep = new GfxButtonTextCaption(MakeImage(100, 30, Color.LightGray),
				MakeImage(100, 30, Color.Gray), "Step", frm.Font, Color.Black, Color.White, 10, 70, 1, Color.Magenta);
			GfxButtonImageCaption btnImage = new GfxButtonImageCaption(MakeImage(40, 30, Color.LightGray),
				MakeImage(40, 30, Color.Gray), MakeImage(16, 16, Color.Green), 120, 70, Color.Magenta);
			GfxPictureBox picLogo = new GfxPictureBox();
			picLogo.Bounds = new Rectangle(170, 70, 0, 0);
			picLogo.Image = MakeImage(32, 32, Color.Orange);
			ExampleProgressBar barProgress = new ExampleProgressBar(new Rectangle(10, 120, 220, 16));

			frmGfx.AddGfxControl(lblStatus);
			frmGfx.AddGfxControl(btnStep);
			frmGfx.AddGfxControl(btnImage);
			frmGfx.AddGfxControl(picLogo);
			frmGfx.AddGfxControl(barProgress);
			// measured by the label itself; word wrap would ask the device for the text height
			lblStatus.WordWrap = false;

			btnStep.OnClick += delegate
			{
				int nValue = Math.Min(barProgress.Value + 10, barProgress.Maximum);
				lblStatus.Text = "Progress: " + nValue + " %";
				// the new text repaints the whole form; the bar paints only what it gains, so it
				// starts again from its minimum after that repaint
				frmGfx.Update();
				barProgress.Value = barProgress.Minimum;
				barProgress.Value = nValue;
			};

			frm.Controls.Add(frmGfx);
			Application.Run(frm);
		}
	}
}

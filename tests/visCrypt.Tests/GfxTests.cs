/*
 * Drives GfxPanel through its non-public mouse handlers to check when a drawn button counts as
 * clicked. It also checks that a panel built with true survives being shrunk to nothing.
 */
using System.Drawing;
using System.Windows.Forms;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class GfxTests
	{
		[Fact]
		public void APanelClicksAButtonOnlyWhenPressAndReleaseAreOnIt()
		{
			Form frm = new Form();
			GfxPanel pnl = new GfxPanel(false);
			pnl.Bounds = new Rectangle(0, 0, 200, 100);
			frm.Controls.Add(pnl);
			Bitmap bmp = new Bitmap(60, 20);
			GfxButtonTextCaption btn = new GfxButtonTextCaption(bmp, bmp, "Step", frm.Font, Color.Black, Color.White, 10, 10, 1, Color.Magenta);
			pnl.AddGfxControl(btn);
			int nClicks = 0;
			btn.OnClick += delegate { nClicks++; };

			// The button covers x 10 to 69 and y 10 to 29. Only the first pair presses and
			// releases inside it; the second releases outside, and the third presses outside.
			foreach (Point[] axPress in new[] { new[] { new Point(15, 15), new Point(60, 25) }, new[] { new Point(15, 15), new Point(100, 50) },
				new[] { new Point(100, 50), new Point(15, 15) } })
			{
				Mouse(pnl, "OnMouseDown", axPress[0]);
				Mouse(pnl, "OnMouseUp", axPress[1]);
			}

			Assert.Equal(1, nClicks);
			Assert.Equal(new Rectangle(10, 10, 60, 20), btn.Bounds);
			frm.Dispose();
		}

		[Fact]
		public void ADoubleBufferedPanelCanBeMinimized()
		{
			GfxPanel pnl = new GfxPanel(true);
			pnl.Bounds = new Rectangle(0, 0, 200, 100);
			// The test passes if resizing to zero and disposing throw nothing.
			pnl.Size = new Size(0, 0);
			pnl.Dispose();
		}

		private static void Mouse(GfxPanel pnl, string sHandler, Point pt)
		{
			// Calls the protected handler by reflection with a left-button event at pt.
			typeof(GfxPanel).GetMethod(sHandler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(pnl, new object[] { new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0) });
		}
	}
}

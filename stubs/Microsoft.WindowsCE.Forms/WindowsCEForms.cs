// Stand-in for the Windows Mobile device framework assembly Microsoft.WindowsCE.Forms.
// Only the members the program calls; there is no soft input panel and no message window here.
using System;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>The soft input panel: remembers whether it is shown; it covers nothing.</summary>
	public class InputPanel
	{
		public bool Enabled { get; set; }

		public Rectangle Bounds
		{
			get { return Rectangle.Empty; }
		}
	}

	/// <summary>A window message as WndProc receives it.</summary>
	public struct Message
	{
		public int Msg;
	}

	/// <summary>A hidden message window; no system message reaches it here.</summary>
	public class MessageWindow : IDisposable
	{
		public IntPtr Hwnd
		{
			get { return IntPtr.Zero; }
		}

		protected virtual void WndProc(ref Message m)
		{
		}

		public void Dispose()
		{
		}
	}
}

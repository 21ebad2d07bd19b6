using System.Runtime.InteropServices;

namespace dorlato
{
	/// <summary>
	/// Structure used for launching a process via the CreateProcess API call
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal sealed class ProcessInfo 
	{
		/// <summary>
		/// Sequential layout keeps declaration order, so these four fields must stay in the order
		/// CreateProcess fills them.
		/// </summary>
		public ProcessInfo() 
		{ 
		} 
		
		//Public variables 
		public System.IntPtr hProcess = System.IntPtr.Zero; 
		public System.IntPtr hThread = System.IntPtr.Zero; 
		public int dwProcessID = 0; 
		public int dwThreadID = 0; 
	}	; 
}

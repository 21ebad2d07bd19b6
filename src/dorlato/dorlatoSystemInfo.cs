using System;
using System.Runtime.InteropServices;
using System.Text;

namespace dorlato
{
	/// <summary>
	/// Information about the device the program runs on.
	/// </summary>
	public class dorlatoSystemInfo
	{
		private const uint IOCTL_HAL_GET_DEVICEID = 0x01010054;

		[DllImport("coredll", EntryPoint="KernelIoControl")]
		static extern bool KernelIoControl(
			uint dwIoControlCode,
			IntPtr lpInBuf,
			int nInBufSize,
			byte[] lpOutBuf,
			int nOutBufSize,
			ref int lpBytesReturned
			);

		/// <summary>
		/// The device ID (preset ID, then platform ID, as the device gives them) as a hex string
		/// shaped like "XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX"; "" when the device gives none.
		/// </summary>
		public static string GetDeviceID()
		{
			byte[] abOut = new byte[256];
			int nReturned = 0;
			if (!KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, abOut, abOut.Length, ref nReturned))
			{
				return "";
			}

			// DEVICE_ID: dwSize, dwPresetIDOffset, dwPresetIDBytes, dwPlatformIDOffset, dwPlatformIDBytes
			int nPresetOffset = BitConverter.ToInt32(abOut, 4);
			int nPresetBytes = BitConverter.ToInt32(abOut, 8);
			int nPlatformOffset = BitConverter.ToInt32(abOut, 12);
			int nPlatformBytes = BitConverter.ToInt32(abOut, 16);

			StringBuilder sbHex = new StringBuilder(32);
			for (int n = 0; n < nPresetBytes; n++)
				sbHex.Append(abOut[nPresetOffset + n].ToString("X2"));
			for (int n = 0; n < nPlatformBytes; n++)
				sbHex.Append(abOut[nPlatformOffset + n].ToString("X2"));
			string sHex = sbHex.ToString().PadRight(32, '0').Substring(0, 32);

			return sHex.Substring(0, 8) + "-" + sHex.Substring(8, 4) + "-" + sHex.Substring(12, 4) + "-"
				+ sHex.Substring(16, 4) + "-" + sHex.Substring(20, 12);
		}
	}
}

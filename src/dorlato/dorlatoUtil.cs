/*
 * Static helpers for a .NET Compact Framework program on Windows CE devices. Most of them wrap
 * coredll and aygshell calls. A native window handle is usually found by giving a control mouse
 * capture and reading it back with GetCapture; the hidden TreeView treDummy serves as that window
 * for icon and text-measuring calls. Other parts scale the layout for high-resolution screens,
 * load embedded images and icons, build tooltip string tables and .ico images in unmanaged memory,
 * keep a registry-based trial period, clear user notifications, listen for a registered power-on
 * message and switch the input panel. Several calls depend on order and state: the scale factor is
 * cached on first use, SIPSetDummyMenu must come before SIPEnabled for menu swapping, and
 * StartPowerEventHandler must come before StopPowerEventHandler.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.IO;
using System.Text;
using System.Globalization;
using System.Net;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Runtime.InteropServices;


// PocketCSE utility class

namespace dorlato
{
	/// <summary>
	/// Summary description for dorlatoUtil.
	/// </summary>
	public class dorlatoUtil
	{
		#region DLL Imports

		///////////////////////////////////////////////////////////////////
		// DLL Functions
		///////////////////////////////////////////////////////////////////
		#region Defines

		private const uint SHGFI_ICON					= 0x00000100;
		private const int DEFAULT_PALETTE				= 15;
		private const int GMEM_FIXED					= 0;
		private const int LMEM_MOVEABLE					= 0x0002;
		private const int LMEM_ZEROINIT					= 0x0040;
		/// <summary>
		/// LPTR asks LocalAlloc for fixed, zero-filled memory. StringToHGlobalUni, ExecuteDoc and
		/// AllocateUnmanagedStringArray copy only the characters, so the zero fill supplies each
		/// string's terminating null.
		/// </summary>
		private const int LPTR							= (GMEM_FIXED | LMEM_ZEROINIT);
		/// <summary>
		/// These toolbar message numbers are offsets from WM_USER, which is declared below; C#
		/// constants may refer to later constants. CreateToolBarToolTips sends them to the menu
		/// bar.
		/// </summary>
		private const int TB_SETTOOLTIPS				= (WM_USER + 81);
		private const int TB_SETSTYLE 					= (WM_USER + 56);
		private const int TB_GETSTYLE 					= (WM_USER + 57);	
		private const int TBSTYLE_TOOLTIPS				= 0x0100;
		/// <summary>
		/// 4352 is 0x1100, so the value is 4360; GetIconHandle sends this to the hidden TreeView to
		/// get its native image list.
		/// </summary>
		private const int TVM_GETIMAGELIST				= 4352 + 8;//(TV_FIRST + 8)
		private const int WM_USER     					= 0x0400;
		private const int WM_CTLCOLORSTATIC				= 0x0138;
		private const int WM_CTLCOLOREDIT				= 0x0133;
		private const int WM_SETREDRAW                  = 0x000B;
		private const int RDW_ERASE						= 0x0004;
		private const int RDW_FRAME						= 0x0400;
		private const int RDW_INVALIDATE				= 0x0001;

		// window flags to define the area of children of control can be redrawn
		private const int RDW_ALLCHILDREN				= 0x0080;

		private const int EM_GETLINECOUNT				= 0x00ba;
		/// <summary>
		/// Combined in GetTextHeight, DT_CALCRECT makes DrawText only measure, and DT_WORDBREAK
		/// makes it wrap at the rectangle's width, so the call grows the rectangle's bottom instead
		/// of painting.
		/// </summary>
		private const int DT_CALCRECT					= 0x00000400;
		private const int DT_WORDBREAK					= 0x00000010;

		// From struct for SHRGINFO
		private const uint GN_CONTEXTMENU				= 1000;
		/// <summary>
		/// RecognizeTapAndHold passes SHRG_RETURNCMD so that SHRecognizeGesture returns
		/// GN_CONTEXTMENU to the caller rather than notifying the parent window.
		/// </summary>
		private const uint SHRG_RETURNCMD				= 0x00000001;
		private const uint SHRG_NOTIFYPARENT			= 0x00000002;
		private const uint SHRG_LONGDELAY				= 0x00000008;
		private const uint SHRG_NOANIMATION				= 0x00000010;

		// PlaySound Flags

		private const int SND_SYNC              = 0x0000;  /* play synchronously (default) */
		private const int SND_ASYNC             = 0x0001;  /* play asynchronously */
		private const int SND_NODEFAULT         = 0x0002;  /* silence (!default) if sound not found */
		private const int SND_MEMORY            = 0x0004;  /* pszSound points to a memory file */
		private const int SND_LOOP              = 0x0008;  /* loop the sound until next sndPlaySound */
		private const int SND_NOSTOP            = 0x0010;  /* don't stop any currently playing sound */
                                              
		private const int SND_NOWAIT         =  0x00002000; /* don't wait if the driver is busy */
		private const int SND_ALIAS          =  0x00010000; /* name is a registry alias */
		private const int SND_ALIAS_ID       =  0x00110000; /* alias is a predefined id */
		private const int SND_FILENAME       =  0x00020000; /* name is file name */
		private const int SND_RESOURCE       =  0x00040004; /* name is resource name or atom */
		

		#endregion

		#region Struct defines

		private class BITMAP 
		{
			public int bmType;
			public int bmWidth;
			public int bmHeight;
			public int bmWidthBytes;
			public Int16 bmPlanes;
			public Int16 bmBitsPixel;
			private IntPtr	bmBits;
		}

		/// <summary>
		/// biPlanes and biBitCount are packed into one 32-bit field, with the plane count in the
		/// low 16 bits and the bit count in the high 16. Ten four-byte fields give the 40-byte
		/// header that GetIcon both passes to CreateDIBSection and writes into the .ico stream.
		/// </summary>
		private class BITMAPINFOHEADER 
		{
			public UInt32 biSize;
			public Int32 biWidth;
			public Int32 biHeight;
			public UInt32 biPlanesAndBitcount;
			public UInt32 biCompression;
			public UInt32 biSizeImage;
			public Int32 biXPelsPerMeter;
			public Int32 biYPelsPerMeter;
			public UInt32 biClrUsed;
			public UInt32 biClrImportant;
		}


		/// <summary>
		/// Sequential layout keeps the native field order; RecognizeTapAndHold sets cbSize to the
		/// marshaled size, 20 bytes for five four-byte fields.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class SHRGINFO 
		{
			public uint cbSize = 0;
			public IntPtr hwndClient = IntPtr.Zero;
			public int x = 0;
			public int y = 0;
			public uint dwFlags = 0; 
		}


		/// <summary>
		/// Fifteen fields, each four bytes on a 32-bit device, make the 60 bytes that ExecuteDoc
		/// writes into cbSize.
		/// </summary>
		private struct SHELLEXECUTEEX 
		{
			public uint cbSize;
			public uint fMask;
			public IntPtr hwnd;
			public IntPtr lpVerb;
			public IntPtr lpFile;
			public IntPtr lpParameters;
			public IntPtr lpDirectory;
			public int nShow;
			public IntPtr hInstApp;
			public IntPtr lpIDList;
			public IntPtr lpClass;
			public IntPtr hkeyClass;
			public uint dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		} 



		#endregion

		#region Function definitions

		/// <summary>
		/// The imports below bind Windows CE system functions in coredll; SHFindMenuBar and
		/// SHRecognizeGesture come from aygshell.
		/// </summary>
		[DllImport("coredll", EntryPoint="DestroyIcon")]
		static extern bool DestroyIcon(
			IntPtr hIcon
			);

		[DllImport("coredll", EntryPoint="DeleteObject")]
		static extern bool DeleteObject(
			IntPtr hGdiObj
			);

		[DllImport("coredll", EntryPoint="SelectObject")]
		static extern IntPtr SelectObject(
			IntPtr hdc, 
			IntPtr bmp
			);

		[DllImport("coredll", EntryPoint="DeleteDC")]
		static extern bool DeleteDC(
			IntPtr hDC
			);

		[DllImport("coredll", EntryPoint="SetBkColor")]
		static extern uint SetBkColor(
			IntPtr hdc, 
			uint color
			);

		[DllImport("coredll", EntryPoint="CreateCompatibleBitmap")]
		static extern IntPtr CreateCompatibleBitmap(
			IntPtr hdc, 
			int nWidth, 
			int nHeight
			);

		[DllImport("coredll", EntryPoint="CreateCompatibleDC")]
		static extern IntPtr CreateCompatibleDC(
			IntPtr hdc
			);

		[DllImport("coredll", EntryPoint="GetPaletteEntries")]
		static extern uint GetPaletteEntries(
			IntPtr hpal, 
			uint iStartIndex, 
			uint nEntries, 
			int[] lppe
			);
		
		[DllImport("coredll", EntryPoint="GetSystemPaletteEntries")]
		static extern uint GetSystemPaletteEntries(
			IntPtr hdc, 
			uint iStartIndex, 
			uint nEntries, 
			int[] lppe
			);

		[DllImport("coredll", EntryPoint="GetObject")] 
		static extern int GetObject(
			IntPtr hObj, 
			int cb, 
			BITMAP bi
			);

		[DllImport("coredll", EntryPoint="DrawIconEx")]
		static extern bool DrawIconEx(
			IntPtr hdc,
			int xLeft,
			int yTop,
			IntPtr hIcon,
			int cxWidth,
			int cyWidth,
			uint istepIfAniCur,
			int hbrFlickerFreeDraw,
			DI_Flags diFlags
			);

		/// <summary>
		/// Returns a bitmap handle and, through ppvBits, a pointer to its pixel memory; GetIcon
		/// draws into the bitmap and then copies the bytes from that pointer.
		/// </summary>
		[DllImport("coredll", EntryPoint="CreateDIBSection")]
		static extern IntPtr CreateDIBSection( 
			IntPtr hdc, 
			BITMAPINFOHEADER pbmi, 
			uint iUsage, 
			out IntPtr ppvBits, 
			IntPtr hSection, 
			uint dwOffset
			); 

		[DllImport("coredll", EntryPoint="GetStockObject")]
		static extern IntPtr GetStockObject(
			int fnObject
			);
      
		/// <summary>
		/// Fills the arrays with new icon handles owned by the caller; IconFromExtension hands one
		/// to GetManagedIcon, which destroys it.
		/// </summary>
		[DllImport("coredll", EntryPoint="ExtractIconEx")]
		static extern int ExtractIconEx(
			string lpszFile,
			int nIconIndex,
			IntPtr[] phIconLarge,
			IntPtr[] phIconSmall,
			int nIcons
			);

		[DllImport("coredll", EntryPoint = "ShellExecuteEx")]
		static extern int ShellExecuteEx(ref SHELLEXECUTEEX ex);

		[DllImport("coredll", EntryPoint="GetDiskFreeSpaceEx")]
		public static extern int GetDiskFreeSpaceEx(
			string DirectoryName, 
			out ulong FreeBytesAvailable, 
			out ulong TotalBytesAvailable,
			out ulong TotalFreeBytes
			);

		[DllImport("coredll.dll", EntryPoint="GetTextExtentExPoint")]
		private static extern int GetTextExtentExPoint(
			IntPtr hdc, 
			string lpString, 
			int cchString, 
			int nMaxExtent, 
			out int lpnFit,
			int[] alpDx,
			ref Size size
			);

		[DllImport("coredll.dll", EntryPoint="DrawText")]
		private static extern int DrawText(
			IntPtr hdc, 
			string lpString, 
			int cchString, 
			ref Rectangle rectBounds, 
			int nDT_Options
			);

		[DllImport("coredll", EntryPoint="GetLastError")]
		static extern int GetLastError();

		[DllImport("coredll", EntryPoint="CeRunAppAtEvent")]
		static extern int CeRunAppAtEvent(
			string sAppName, 
			int nWhichEvent
			);

		/// <summary>
		/// The same string yields the same message number in every process, which lets
		/// PowerOnAlarmWindow recognise the message sent under its window name.
		/// </summary>
		[DllImport("coredll", EntryPoint="RegisterWindowMessage")]
		static extern UInt32 RegisterWindowMessage(
			string sWindowName
			);
		

		/// <summary>
		/// Returns the window that holds mouse capture; GetHWnd, ForceBringToFront, GetIconHandle
		/// and CreateToolBarToolTips set Control.Capture and read this to learn a control's native
		/// handle.
		/// </summary>
		[DllImport("coredll", EntryPoint="GetCapture")]
		static extern IntPtr GetCapture();

		[DllImport("coredll", EntryPoint="GetDC")]
		static extern IntPtr GetDC(IntPtr hWnd);
		
		[DllImport("coredll", EntryPoint="ReleaseDC")]
		static extern int ReleaseDC(
			IntPtr hWnd, 
			IntPtr hDC
			);

		[DllImport("coredll", EntryPoint="SetCapture")]
		static extern IntPtr SetCapture(IntPtr hwnd);
	
		[DllImport("coredll", EntryPoint="LocalAlloc")]
		static extern IntPtr LocalAlloc(int flags, int size);

		[DllImport("coredll", EntryPoint="LocalFree")]
		static extern IntPtr LocalFree(IntPtr p);

		[DllImport("aygshell", EntryPoint="SHFindMenuBar")]
		static extern IntPtr SHFindMenuBar(IntPtr hwnd);

		[DllImport("aygshell", EntryPoint="SHRecognizeGesture")]
		static extern uint SHRecognizeGesture(SHRGINFO shrg);

		[DllImport("coredll", EntryPoint="ImageList_GetIcon")]
		static extern IntPtr ImageList_GetIcon(
			IntPtr himl, 
			int i,
			UInt32 flags
			) ;

		[DllImport("coredll", EntryPoint="SetForegroundWindow")]
		static extern bool SetForegroundWindow(
			IntPtr hWnd
			);

		[DllImport("coredll", EntryPoint="RedrawWindow")]
		static extern bool RedrawWindow(
			IntPtr hWnd, 
			int rect, 
			int region, 
			int flags
			);

		[DllImport("CoreDll", EntryPoint = "SetWindowText")]
		public static extern Int32 SetWindowText(
			IntPtr hWnd, 
			string lpString
			);

		public enum CSIDL
		{
			CSIDL_DESKTOP			= 0x0000,			// <desktop>
			CSIDL_PROGRAMS			= 0x0002,			// Start Menu\Programs
			CSIDL_PERSONAL			= 0x0005,			// "My Documents" folder;
			CSIDL_FAVORITES_GRYPHON = 0x0006,			// the folder URLs and contacts are saved into
			CSIDL_STARTUP			= 0x0007,			// Start Menu\Programs\Startup
			CSIDL_STARTMENU			= 0x000B,			// Start Menu
			CSIDL_FONTS				= 0x0014,			// <windows\fonts>
			CSIDL_FAVORITES			= 0x0016,			// <user name>\Favorites

			CSIDL_WINDOWS			= 0x0024,			// Windows directory
		}

		/// <summary>
		/// The native function writes the folder path into the character buffer of pcPath, so
		/// GetSpecialFolderPath passes a string pre-filled with 260 nulls and trims it afterwards.
		/// </summary>
		[DllImport("CoreDll", EntryPoint="SHGetSpecialFolderPath", CharSet = CharSet.Unicode)]
		static extern Int32 SHGetSpecialFolderPath (
			Int32 hWndOwner,
			string pcPath,
			CSIDL folder,
			bool create);


		/// <summary>
		/// The ProcessInfo object receives the new process and thread handles; the CreateProcess
		/// wrapper closes both right after the call.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		static extern bool CreateProcess(
			string pszImageName, 
			string  pszCmdLine, 
			IntPtr psaProcess, 
			IntPtr psaThread, 
			int fInheritHandles, 
			int fdwCreate, 
			IntPtr pvEnvironment, 
			IntPtr pszCurDir, 
			IntPtr psiStartInfo, 
			ProcessInfo pi
			);

		[DllImport("coredll.dll")]
		static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Four SendMessage overloads let callers pass either a handle or a plain int as wParam and
		/// lParam without casting.
		/// </summary>
		[DllImport("coredll", EntryPoint="SendMessage")]
		static extern int SendMessage(
			IntPtr hWnd, 
			int msg, 
			IntPtr wParam,
			IntPtr lParam
			);
		[DllImport("coredll", EntryPoint="SendMessage")]
		static extern int SendMessage(
			IntPtr hWnd, 
			int msg, 
			IntPtr wParam,
			int lParam
			);
		[DllImport("coredll", EntryPoint="SendMessage")]
		static extern int SendMessage(
			IntPtr hWnd, 
			int msg, 
			int wParam,
			IntPtr lParam
			);
		[DllImport("coredll", EntryPoint="SendMessage")]
		static extern int SendMessage(
			IntPtr hWnd, 
			int msg, 
			int wParam,
			int lParam
			);

		/// <summary>
		/// Called with a zero-length buffer, this reports the needed size in pcBytesNeeded;
		/// DeleteNotificationsMatching calls it twice in that way.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		static extern bool CeGetUserNotification(
			IntPtr hNotification, 
			int cBufferSize, 
			out int pcBytesNeeded, 
			byte[] Buffer
			);

		[DllImport("coredll.dll", SetLastError=true)]
		static extern bool CeGetUserNotificationHandles(
			IntPtr[] rghNotifications, 
			int cHandles, 
			out int pcHandlesNeeded
			);

		[DllImport("coredll.dll", SetLastError=true)]
		static extern bool CeClearUserNotification(IntPtr hNotification);

		[DllImport("coredll", EntryPoint="PlaySound" )]
		public static extern bool PlaySound(
			string szSound, 
			IntPtr hMod, 
			int flags 
			);

		#endregion

		#endregion

		/// <summary>
		/// Every member is static; the instance constructor does nothing.
		/// </summary>
		public dorlatoUtil()
		{
		}

		public static System.Drawing.Rectangle MainFormBounds
		{
			get
			{
				return rectMainFormBounds;
			}
			set
			{
				rectMainFormBounds = value;
			}
		}


		/// <summary>
		/// Allocates (length + 1) * 2 zeroed bytes and copies only the UTF-16 characters, so the
		/// last two zero bytes end the string; "ab" gives 6 bytes of which 4 are copied. A null
		/// string returns IntPtr.Zero, and the caller frees the block with FreeHGlobal.
		/// </summary>
		public static IntPtr StringToHGlobalUni(string s)
		{
			if (s == null) 
				return IntPtr.Zero;
			
			int size = (s.Length + 1) * 2;
			IntPtr ptr = LocalAlloc(LPTR, size);
			byte[] bytestr = System.Text.Encoding.Unicode.GetBytes(s);
			Marshal.Copy(bytestr, 0, ptr, bytestr.Length);
			return ptr;
		}


		/// <summary>
		/// Turns a failed LocalAlloc into OutOfMemoryException, so a returned handle is never zero.
		/// </summary>
		public static IntPtr AllocHGlobal(int cb)
		{
			IntPtr hGlobal = LocalAlloc(LPTR, cb);
			if (hGlobal == IntPtr.Zero)
			{
				throw new OutOfMemoryException();
			}
			else
			{
				return hGlobal;
			}
		}

		/// <summary>
		/// A zero handle is ignored, so freeing a pointer that was never allocated is allowed.
		/// </summary>
		public static void FreeHGlobal(IntPtr hGlobal)
		{
			if (hGlobal != IntPtr.Zero)
			{
				LocalFree(hGlobal);
			}
		}


		// Hi-Resolution devices have the double resolution like PDAs

		public static int HiResFactor
		{
			get
			{
				// Zero means not yet computed; the first call fixes the factor for the rest of the
				// run. A screen wider than 320 pixels, such as 480, gives 2, and 240 or 320 give
				// 1, measured in whatever orientation the screen has at that moment.
				if (gnHiResFactor == 0)
				{
					if (Screen.PrimaryScreen.Bounds.Width > 320)
					{
						gnHiResFactor = 2;
					}
					else
					{
						gnHiResFactor = 1;
					}
				}
				return gnHiResFactor;
			}
		}

		// We've got problem with the PlaySound() function of some iPaq models
		// with Windows CE 3, we think that was caused be an error in that
		// old firmware.

		public static bool IsServicePack2
		{
			get
			{
				// Only runtime 1.0 builds below 3316 report false; any other version, including
				// later majors, reports true.
				if (Environment.Version.Major == 1 && Environment.Version.Minor == 0 && 
					Environment.Version.Build < 3316)
				{
					return false;
				}
				return true;
			}
		}


		/// <summary>
		/// Draws the whole image at its natural size with its top-left corner at left and top,
		/// passing attr through (for example a transparent colour key).
		/// </summary>
		public static void DrawImage(Graphics gfx, Image img, int left, int top, ImageAttributes attr)
		{
			gfx.DrawImage(img, 
				new Rectangle(left, top, img.Width, img.Height),
				0, 0, 
				img.Width, img.Height,
				GraphicsUnit.Pixel, attr);
		}

		public static void DrawImage(Graphics gfx, Image img, Rectangle rectDest, ImageAttributes attr)
		{
			gfx.DrawImage(img, 
				rectDest,
				0, 0, 
				img.Width, img.Height,
				GraphicsUnit.Pixel, attr);
		}

		public static void DrawImage(Graphics gfx, Image img, int left, int top)
		{
			gfx.DrawImage(img, left, top);
		}



		/// <summary>
		/// Looks up "&lt;assembly name&gt;.img.norm.&lt;name&gt;" at factor 1 and "&lt;assembly
		/// name&gt;.img.hires.&lt;name&gt;" otherwise; a missing resource or any exception while
		/// decoding returns null.
		/// </summary>
		public static Bitmap LoadImageRes(string sResName)
		{
			Bitmap imgReturn = null;
			try
			{
				Assembly asm = Assembly.GetExecutingAssembly();

				string sResClass = asm.GetName().Name + ".img.";
				if (HiResFactor == 1)
				{
					sResClass += "norm.";
				}
				else
				{
					sResClass += "hires.";
				}
				Stream resStream = asm.GetManifestResourceStream(sResClass + sResName);
				if (resStream != null)
				{
					imgReturn = new Bitmap(resStream);
				}
			}
			catch (Exception)
			{
			}
			return (imgReturn);
		}

		/// <summary>
		/// The prefix is the namespace of the object's runtime type, so callers pass any object
		/// from the namespace that holds the resource; the stream is null when the name is not
		/// found.
		/// </summary>
		public static Stream LoadEmbeddedResource(object objNamespace, string sResName)
		{
			try
			{
				Assembly asm = Assembly.GetExecutingAssembly();
				string sResClass = objNamespace.GetType().Namespace + ".";
				Stream resStream = asm.GetManifestResourceStream(sResClass + sResName);
				return (resStream);
			}
			catch (Exception)
			{
			}
			return (null);
		}

		
		/// <summary>
		/// Loads "&lt;namespace&gt;.&lt;prefix&gt;.0.ico", then 1, 2 and so on, stopping at the
		/// first missing index, so a gap in the numbering hides every later icon. An error shows a
		/// message box, and icons already added stay in the list.
		/// </summary>
		public static void FillImageList(string sNamespace, string sResPathPrefix, ImageList imglst)
		{
			try
			{
				Assembly asm = Assembly.GetExecutingAssembly();
				string	sResClass = sNamespace + "." + sResPathPrefix + ".";
				string	sResSuffix = ".ico";
				int nIndex = 0;
				Stream resStream;
				while ((resStream = asm.GetManifestResourceStream(sResClass + nIndex.ToString() + sResSuffix)) != null)
				{
					imglst.Images.Add(new Icon(resStream));
					nIndex++;
				}
			}
			catch (Exception exc)
			{
				dorlatoUtil.MsgBox("FillImageList: Error loading icons: " + exc.Message);
			}
		}

		public static ImageList CreateToolBarImageList(object objNamespace, string sFolder)
		{
			return CreateToolBarImageList(objNamespace.GetType().Namespace, sFolder);
		}

		/// <summary>
		/// Factor 2 gives 32x32 icons from the ".hires" folder, otherwise 16x16 icons from ".norm",
		/// both through FillImageList.
		/// </summary>
		public static ImageList CreateToolBarImageList(string sNamespace, string sFolder)
		{
			ImageList bmgl = new ImageList();
			if (dorlatoUtil.HiResFactor == 2)
			{

				bmgl.ImageSize = new Size(32, 32);
				dorlatoUtil.FillImageList(sNamespace, sFolder + ".hires", bmgl);
			}
			else
			{
				bmgl.ImageSize = new Size(16, 16);
				dorlatoUtil.FillImageList(sNamespace, sFolder + ".norm", bmgl);
			}

			return (bmgl);
		}

		/// <summary>
		/// Places the context menu above the toolbar by estimation: x is the button's index times a
		/// fixed 20 pixels times the scale factor, and if the button is not in the toolbar the
		/// index equals the button count.
		/// </summary>
		public static void ShowToolButtonMenu(ToolBar barTool, ToolBarButton btnToolBar, ContextMenu mnuContext)
		{
			Point posContext = new Point();
			int nCount = 0;

			// determine the x position of the toolbarbutton (hopefully it is correct)
			for (int n = 0; n < barTool.Buttons.Count; n++)
			{
				if (barTool.Buttons[n] == btnToolBar)
				{
					break;
				}
				nCount++;
			}
			posContext.X = nCount * 20 * HiResFactor;	// use the constant value of toolbarbutton size * distance

			// adjust the y position of the context menu to appear above the tool bar

			int nLineSpace = 18;
			if (HiResFactor == 2)
			{
				nLineSpace = 34;
			}
			if (Language == "zh")
			{
				nLineSpace += HiResFactor; // have a extra space of +1/+2 for chinese
			}

			// Height starts at the factor and adds 10 * factor per separator (text starting with
			// '-') and the line space per other item; at factor 1 three items with one separator
			// give 1 + 18 + 10 + 18 = 47, so Y = Top - 47.
			int nMenuHeight = HiResFactor;
			for (int n = 0; n < mnuContext.MenuItems.Count; ++n)
			{
				MenuItem mnuItem = mnuContext.MenuItems[n];
				if (mnuItem.Text.Length > 0 && mnuItem.Text[0] == '-')
				{
					nMenuHeight += (10 * HiResFactor); // use smaller height for the line 
				}
				else
				{
					nMenuHeight += nLineSpace;
				}
			}
			posContext.Y = barTool.Top - nMenuHeight;

			mnuContext.Show(barTool.Parent, posContext);
		}


		/// <summary>
		/// Assigns the list to the hidden TreeView, captures it to get its handle, asks it for the
		/// native image list and extracts icon index from it. The caller owns the returned icon
		/// handle; IntPtr.Zero comes back if the handle or the list cannot be found.
		/// </summary>
		public static IntPtr GetIconHandle(ImageList imglst, int index)
		{
			IntPtr hIcon = IntPtr.Zero;

			treDummy.ImageList = imglst;
			treDummy.Capture = true;

			// call GetCapture to obtain the handle of the TreeView
			IntPtr hWnd = GetCapture();
			treDummy.Capture = false;
			if (hWnd != IntPtr.Zero) 
			{
				IntPtr himl = (IntPtr)SendMessage(hWnd, TVM_GETIMAGELIST, 0, 0);
				if (himl != IntPtr.Zero) 
				{
					hIcon = ImageList_GetIcon(himl, index, 0);
				}
			}
			return (hIcon);
		}

		
		/// <summary>
		/// Copies the document path as UTF-16 into a zeroed buffer of length * 2 + 2 bytes, so the
		/// extra two bytes end the string. With fMask 0 no process handle is returned, the buffer
		/// is freed after the call, and the native result (nonzero on success) is returned.
		/// </summary>
		public static int ExecuteDoc(string sDoc)
		{
			int nRet		= sDoc.Length * 2 + 2;

			IntPtr ptr		= LocalAlloc(LPTR, nRet);

			byte[] bytes	= System.Text.Encoding.Unicode.GetBytes(sDoc);
			Marshal.Copy(bytes, 0, ptr, nRet - 2);

			SHELLEXECUTEEX exc = new SHELLEXECUTEEX();
			exc.cbSize				= 60;
			exc.dwHotKey			= 0;
			exc.fMask				= 0;
			exc.hIcon				= IntPtr.Zero;
			exc.hInstApp			= IntPtr.Zero;
			exc.hProcess			= IntPtr.Zero;
			exc.lpClass				= IntPtr.Zero;
			exc.lpDirectory			= IntPtr.Zero;
			exc.lpIDList			= IntPtr.Zero;
			exc.lpParameters		= IntPtr.Zero;
			exc.lpVerb				= IntPtr.Zero;
			exc.nShow				= 0;
			exc.lpFile				= ptr;

			nRet = ShellExecuteEx(ref exc);

			LocalFree(ptr);

			return (nRet);
		}

		/// <summary>
		/// Sends EM_GETLINECOUNT to the native edit window; 0 means the handle could not be found.
		/// </summary>
		public static int GetLineCount(TextBox text)
		{
			IntPtr hWnd = GetHWnd(text);
			if (hWnd != IntPtr.Zero)
			{
				return SendMessage(hWnd, EM_GETLINECOUNT, 0, 0);
			}
			return (0);
		}

		
		// the Form.BringToFront() method only brings a window to the
		// top of the z-order (over sibling windows). To really force a window to the top,
		// use the SetForegroundWindow Win32 function instead.

		public static void ForceBringToFront(Form frm)
		{
			// Show comes first so that the form has a visible window before its handle is read and
			// raised.
			frm.Show();

			IntPtr hWnd = IntPtr.Zero;
			// The form's capture state is saved and restored around the GetCapture read so the
			// caller's mouse capture is left as it was.
			bool bLastCapture = frm.Capture;
			frm.Capture = true;
			hWnd = dorlatoUtil.GetCapture();	// GetCapture() returns the hWnd of the window
			//   that has captured the mouse.
			frm.Capture = bLastCapture;
			dorlatoUtil.SetForegroundWindow(hWnd);
			frm.Refresh();
		}

		/// <summary>
		/// sText is set only when the whole file was read; any exception, including a missing file,
		/// returns false and leaves sText unchanged.
		/// </summary>
		public static bool ReadTextFile(string sFileName, ref string sText)
		{
			try
			{
				using (StreamReader objReader = new StreamReader(sFileName))
				{
					sText = objReader.ReadToEnd();
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Creates or overwrites the file; any exception returns false.
		/// </summary>
		public static bool WriteTextFile(string sFileName, string text)
		{
			try
			{
				using(StreamWriter objWriter = new StreamWriter(sFileName))
				{
					objWriter.Write(text);
					return true;
				}
			}
			catch(Exception)
			{
				return false;
			}
		}

		public static string ApplicationName
		{
			get
			{
				return Assembly.GetExecutingAssembly().GetName().Name;
			}
		}

		public static string ApplicationDirectory
		{
			get
			{
				// Removes characters from the end of the code base until a backslash is last, so
				// "\Program Files\App\App.exe" becomes "\Program Files\App\"; a path without any
				// backslash becomes empty.
				StringBuilder sbPath = new StringBuilder(Assembly.GetExecutingAssembly().GetName().CodeBase);
				// Strip out whatever file name is there after the path name.
				if ((sbPath != null) && (sbPath.Length > 0))
				{
					while (sbPath.Length > 0)
					{
						if (sbPath[sbPath.Length - 1] == '\\')
						{
							break;
						}
						sbPath.Remove(sbPath.Length - 1, 1);
					}
				}
				return sbPath.ToString();
			}
		}

		/// <summary>
		/// Trims the buffer at the first null and ensures a trailing backslash. An empty result
		/// (the null at index 0) or any exception returns "", which MyDocumentsDirectory and
		/// WindowsDirectory treat as the signal to use their fixed paths.
		/// </summary>
		public static string GetSpecialFolderPath(CSIDL folderID)
		{
			try
			{
				string str = new string('\x00', 260);	
				SHGetSpecialFolderPath(0, str, folderID, false);
				int i = str.IndexOf('\0');
				if(i > 0)
				{
					str = str.Substring(0, i);
					if(str[str.Length - 1] != '\\')
					{
						return str + "\\";
					}
					else
					{
						return str;
					}
				}
			}
			catch
			{
			}
			return "";
		}

		public static string MyDocumentsDirectory
		{
			get
			{
				string sPath = GetSpecialFolderPath(CSIDL.CSIDL_PERSONAL);
				if (sPath.Length > 0)
				{
					return sPath;
				}
				return @"\My Documents\";
			}
		}

		public static string WindowsDirectory
		{
			get
			{
				string sPath = GetSpecialFolderPath(CSIDL.CSIDL_WINDOWS);
				if (sPath.Length > 0)
				{
					return sPath;
				}
				return @"\Windows\";
			}
		}


		/// <summary>
		/// All message boxes here use the assembly name as the caption.
		/// </summary>
		public static void MsgBox(string msg)
		{
			MessageBox.Show(msg, 
				ApplicationName, 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Information, 
				MessageBoxDefaultButton.Button1);
		}
		
		public static System.Windows.Forms.DialogResult MsgBox(
			string msg, 
			System.Windows.Forms.MessageBoxButtons msgboxButtons,
			System.Windows.Forms.MessageBoxIcon msgboxIcon
			)
		{
			return MessageBox.Show(msg, 
				ApplicationName, 
				msgboxButtons, 
				msgboxIcon, 
				MessageBoxDefaultButton.Button1);
		}

		public static void MsgBoxErr(string msg)
		{
			MessageBox.Show(msg, 
				ApplicationName, 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Warning, 
				MessageBoxDefaultButton.Button1);
		}

		public static string DecimalSeparator
		{
			get
			{
				return (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
			}
		}

		public static string ThousandSeparator
		{
			get
			{
				return (CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator);
			}
		}

		public static string Language
		{
			get
			{
				// Lower-cased two-letter ISO code; ShowToolButtonMenu compares it with "zh" to
				// widen menu lines.
				return (CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower());
			}
		}

		/// <summary>
		/// Scans back from the end for the last dot and returns the extension with its dot in lower
		/// case, so "Photo.JPG" gives ".jpg". Names of two characters or fewer and names with no
		/// dot give "".
		/// </summary>
		public static string ExtractFileExt(string sFileName)
		{
			if (sFileName.Length > 2)
			{
				int nLen;
				for(nLen = sFileName.Length - 1; nLen > 0 && sFileName[nLen] != '.'; nLen--);

				if(sFileName[nLen] == '.')
				{
					return(sFileName.Substring(nLen, sFileName.Length - nLen).ToLower());
				}
			}
			return ("");
		}


		// very similar approach as above: cut the extension without dot from FileName
		public static string CutFileExt(string sFileName)
		{
			if (sFileName.Length > 2)
			{
				int nLen;
				for(nLen = sFileName.Length-1; nLen > 0 && sFileName[nLen] != '.'; nLen--);

				if (sFileName[nLen] == '.')
				{
					return(sFileName.Substring(0, nLen));
				}
			}
			return (sFileName);
		}

        
		// very similar approach as above: cut the the filename from an absolute path

		public static string ExtractFilename(string sFileName)
		{
			char[] chars = sFileName.ToCharArray();
			if (chars != null)
			{
				for (int nPos = chars.Length - 1; nPos >= 0; nPos--)
				{
					if (chars[nPos] == '\\' || chars[nPos] == '/')
					{
						return (sFileName.Substring(nPos + 1));
					}
				}
			}
			return (sFileName);
		}






		public static string ClipboardText
		{
			get
			{
				return("");
			}
			set
			{
			}
		}



		/// <summary>
		/// For "a&lt;b&gt;c&lt;/b&gt;d" with "&lt;b&gt;" and "&lt;/b&gt;": nStart is 1 and the end
		/// search from index 4 finds 5. Without patterns nPos is 4 and the count is 1, giving "c";
		/// with patterns nPos is 1 and the count is 5 + 4 - 1 = 8, giving "&lt;b&gt;c&lt;/b&gt;". A
		/// missing start or end pattern gives "".
		/// </summary>
		public static string ExtractPattern(string sText, string sStartPattern, string sEndPattern, bool yReturnPatterns)
		{
			// Searches for the end pattern after the start pattern, so an end pattern that also
			// occurs before it, or equals it, does not end the text.
			int nStart	= sText.IndexOf(sStartPattern);
			int nLen	= nStart < 0 ? -1 : sText.IndexOf(sEndPattern, nStart + sStartPattern.Length);

			if (nStart >= 0 && nLen > nStart)
			{
				int nPos = 0;
				int nCount = 0;
				if (yReturnPatterns == true)
				{
					nPos	= nStart;
					nCount	= nLen + sEndPattern.Length - nPos;
				}
				else
				{
					nPos	= nStart + sStartPattern.Length;
					nCount	= nLen - nPos;
				}

				return (sText.Substring(nPos, nCount));
			}
			return ("");
		}

		/// <summary>
		/// Multiplies position and size of every control by the factor, depth first into child
		/// collections; running it twice on the same controls scales them twice.
		/// </summary>
		public static void ResizeControlsToHiRes(Control.ControlCollection lstControl)
		{
			int nFactor = HiResFactor;
			for (int nIndex = 0; nIndex < lstControl.Count; nIndex++)
			{
				Control ctrl = lstControl[nIndex];
				ctrl.Bounds = new Rectangle(
					ctrl.Left * nFactor,
					ctrl.Top * nFactor,
					ctrl.Width * nFactor,
					ctrl.Height * nFactor);

				if (ctrl.Controls != null && ctrl.Controls.Count > 0)
				{
					ResizeControlsToHiRes(ctrl.Controls);
				}
			}
		}

		/// <summary>
		/// At factor 1 nothing changes.
		/// </summary>
		public static void ResizeFormToHiRes(Form frm)
		{
			if (HiResFactor == 1)
			{
				return;
			}
			ResizeControlsToHiRes(frm.Controls);
		}

		/// <summary>
		/// Characters that are not hex digits map to 0.
		/// </summary>
		private static int HexCharToInt(char a) 
		{ 
			switch (a) 
			{ 
				case '0':
					return 0;
				case '1':
					return 1;
				case '2':
					return 2;
				case '3':
					return 3;
				case '4':
					return 4;
				case '5':
					return 5;
				case '6':
					return 6;
				case '7':
					return 7;
				case '8':
					return 8;
				case '9':
					return 9;
				case 'a':
				case 'A':
					return 10;
				case 'b':
				case 'B':
					return 11;
				case 'c':
				case 'C':
					return 12;
				case 'd':
				case 'D':
					return 13;
				case 'e':
				case 'E':
					return 14;
				case 'f':
				case 'F':
					return 15;
				default:
					return 0;
			} 
		}

		/// <summary>
		/// Adds two hex digits modulo 16 and returns an upper-case digit: 'F' + '3' is 18 % 16 = 2,
		/// giving '2', and 'A' + '5' is 15, giving 'F'.
		/// </summary>
		private static char HexCharAdd(char a, char b)
		{
			int	i = (HexCharToInt(a) + HexCharToInt(b)) % 16;
			if (i > 9)
			{
				return ((char)('A' + i - 10));
			}
			return ((char)('0' + i));
		}

		// a very easy check for trial versions
		//
		// a given ProgramID is added to the given DeviceID which is then checked against a CLSID
		// if this CLSID is not available the method knows that this program is started for the first time
		// and writes the logging CLSID into the registry on this device with the expiry date;
		// in following runs this method does a check for expired cases and returns true of false - trial or full version mode
		//
		// this method only works on Pocket PCs and checks for non-existing entry in the registry.
		// a bad side effect is, that after a hard reset a trial program can be run for another complete trial run ...

		public static bool ValidTrialVersion(string sProgramHexID)
		{
			// The key is built from the template one position at a time, with hyphens copied as
			// they are. Each other position is combined with the program ID's character at the
			// same index, else with the device ID's character at that index, else kept. Device ID
			// characters therefore count only at positions past the end of the program ID.
			bool yValidLicence = false;

			// generate a licence key from given programid and devices id

			string sDummyHexID = "81234AF2-6500-4294-8C70-08AF14CDF6D4";
			string sDeviceID = dorlatoSystemInfo.GetDeviceID();

			StringBuilder sbKey = new StringBuilder(40);
			sbKey.Append("{");
			int nLen = sDummyHexID.Length;
			for (int nPos = 0; nPos < nLen; nPos++)
			{
				char a = sDummyHexID[nPos];
				if (a == '-')
				{
					sbKey.Append(a);
					continue;
				}

				if (nPos < sProgramHexID.Length)
				{
					sbKey.Append(HexCharAdd(a, sProgramHexID[nPos]));
					continue;
				}
				if (nPos < sDeviceID.Length)
				{
					sbKey.Append(HexCharAdd(a, sDeviceID[nPos]));
					continue;
				}
				sbKey.Append(a);
			}
			sbKey.Append("}");
			

			// The braced key is used as a subkey name under HKEY_CLASSES_ROOT\CLSID.
			string sSubKey = "CLSID\\" + sbKey.ToString();

			// still not in the registry, create a new entry and mark it as trial version
			Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sSubKey);
			if (regkey != null)
			{
				// The default value holds the expiry as DateTime ticks in decimal text; a key
				// without that value gives false, and text that is not a number makes
				// Convert.ToInt64 throw out of this method.
				string sKey = (string)regkey.GetValue("");
				if (sKey != null)
				{
					long lTill = System.Convert.ToInt64(sKey);	// stored as absolute date 
					// The licence is valid only strictly inside the 30 days before expiry: a key
					// created on day 0 expires on day 30, so day 10 passes, while day 31, or a
					// clock set back before day 0, fails.
					long lFr   = lTill - (long)(30 * TimeSpan.TicksPerDay);
					DateTime dt = System.DateTime.Now;
					long lNow  = dt.Ticks;
					yValidLicence = (lTill > lNow && lNow > lFr);
				}
				regkey.Close();
			}
			else
			{
				// On the first run the key is created with an expiry 30 days ahead, plus an empty
				// InProcServer32 subkey, and the method returns true; if the key cannot be created
				// it returns false.
				regkey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(sSubKey);
				if (regkey != null)
				{
					regkey.SetValue("", System.DateTime.Now.AddDays(30.0).Ticks.ToString());
					regkey.Close();
					// register a non-existing entry (trick to force windows to call the .exe runtime server)
					regkey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(sSubKey + "\\InProcServer32");
					if (regkey != null)
					{
						regkey.Close();
					}
					yValidLicence = true;
				}
			}
			return (yValidLicence);
		}

		/// <summary>
		/// Both edges are inclusive, and Rectangle.Right and Bottom are X + Width and Y + Height,
		/// so a point on the right or bottom edge counts as inside.
		/// </summary>
		public static bool IsPointInRectangle(Point pt, Rectangle rect)
		{
			return (pt.X >= rect.Left && pt.X <= rect.Right
				&& pt.Y >= rect.Top && pt.Y <= rect.Bottom);
		}

		public static bool IsPointInRectangle(int x, int y, Rectangle rect)
		{
			return (x >= rect.Left && x <= rect.Right
				&& y >= rect.Top && y <= rect.Bottom);
		}

		// portrait and landscape is ugly spelled, but we have enough usage
		// of 'portrait' -- please don't mix it with printing/page-conventions

		public static bool ScreenModePortrait
		{
			get
			{
				// A square screen reports false for both portrait and landscape, and only
				// ScreenModeSquare is true.
				return (Screen.PrimaryScreen.Bounds.Height > Screen.PrimaryScreen.Bounds.Width);
			}
		}

		public static bool ScreenModeLandscape
		{
			get
			{
				return (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height);
			}
		}

		public static bool ScreenModeSquare
		{
			get
			{
				return (Screen.PrimaryScreen.Bounds.Width == Screen.PrimaryScreen.Bounds.Height);
			}
		}

		/// <summary>
		/// Gets the form's handle by capture, finds its menu bar with SHFindMenuBar, adds the
		/// tooltip style and hands the bar a table of string pointers. The returned block must stay
		/// allocated while the tooltips are in use and is later released through
		/// DestroyToolBarToolTips; null input returns IntPtr.Zero.
		/// </summary>
		public static IntPtr CreateToolBarToolTips(Form frm, string[] asToolTip)
		{
			if (asToolTip == null)
			{
				return (IntPtr.Zero);
			}

			IntPtr ptrToolTips = IntPtr.Zero;
			IntPtr hWndMenu = IntPtr.Zero;
			bool bLastCapture = frm.Capture;
			frm.Capture = true;
			hWndMenu = dorlatoUtil.GetCapture();
			frm.Capture = bLastCapture;

			IntPtr hTrayWnd = dorlatoUtil.SHFindMenuBar(hWndMenu);
            
			SendMessage(hTrayWnd, TB_SETSTYLE, 0, SendMessage(hTrayWnd, TB_GETSTYLE, 0, 0) | TBSTYLE_TOOLTIPS);

			SendMessage(hTrayWnd, TB_GETSTYLE, 0, 0);

			ptrToolTips = AllocateUnmanagedStringArray(asToolTip);
			if (ptrToolTips != IntPtr.Zero)
			{
				SendMessage(hTrayWnd, TB_SETTOOLTIPS, asToolTip.Length, ptrToolTips);
				return (ptrToolTips);
			}
			return (IntPtr.Zero);
		}


		/// <summary>
		/// Frees the block and zeroes the caller's variable, so a second call does nothing.
		/// </summary>
		public static void DestroyToolBarToolTips(ref IntPtr ptrToolTips)
		{
			if (ptrToolTips != IntPtr.Zero)
			{
				LocalFree(ptrToolTips);
				ptrToolTips = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Builds one block: a table of four-byte string pointers followed by the null-terminated
		/// strings. With two-byte characters, {"Open","Save"} needs 8 + 10 + 10 = 28 bytes, and the
		/// table entries point to base + 8 and base + 18; the terminators are the zero fill from
		/// LPTR.
		/// </summary>
		private static IntPtr AllocateUnmanagedStringArray(string[] array)
		{
			//allocate unmanaged memory based on array object length
			int iBytes = 4*array.Length;
			for (int iCnt=0;iCnt<array.Length;iCnt++)
			{
				iBytes += (array[iCnt].Length+1)* Marshal.SystemDefaultCharSize;
			}

			IntPtr retValue = LocalAlloc(LPTR, iBytes);
			
			//this is where we will tranfer string array
			IntPtr offSetPtr = retValue;
			// The first string starts right after the pointer table, four bytes per entry.
			IntPtr stringPtr = new IntPtr(retValue.ToInt32() + 4* array.Length);
			
			//marshal a unicode string at a time (back to unmanaged memory)
			for (int iCnt=0 ; iCnt<array.Length ; iCnt++)
			{
				//mov pointer to string into next element of array
				Marshal.WriteInt32(offSetPtr, stringPtr.ToInt32());
				//convert string to byte array
				byte[] bstr = System.Text.Encoding.Unicode.GetBytes(array[iCnt]);
				//marshal bytes to unmanaged memory
				Marshal.Copy(bstr, 0, stringPtr, bstr.Length);
				//move to next element of String array
				offSetPtr = new IntPtr(offSetPtr.ToInt32() + 4);
				//move pointer past the string and its terminator in unmanaged memory
				stringPtr = new IntPtr( stringPtr.ToInt32() + bstr.Length + Marshal.SystemDefaultCharSize) ;                 
			}
			//return array pointer
			return retValue;
		}


		public static void PlaySoundFile(string sFilename)
		{
			// SND_ASYNC returns at once while the sound plays, and SND_FILENAME makes the argument
			// a file path.
			PlaySound(sFilename, IntPtr.Zero, SND_ASYNC | SND_FILENAME);
		}

		public static void PlaySoundDefault()
		{
			// Nothing plays when the default sound file is missing.
			string sWavFile = @"\Windows\Default.wav";
			if (System.IO.File.Exists(sWavFile))
			{
				PlaySoundFile(sWavFile);
			}
		}

		/// <summary>
		/// Any conversion failure, such as "abc" or a value beyond the int range, returns nDefault;
		/// a null string converts to 0 rather than to the default.
		/// </summary>
		public static int StrToIntDef(string sValue, int nDefault)
		{
			try
			{
				return(System.Convert.ToInt32(sValue));
			}
			catch
			{
				return nDefault;
			}
		}

		public static bool IsIPAddress(string host)
		{
			bool	bDigit = false;
			int		nDots = 0;
			foreach(char ch in host)
			{
				if(ch >= '0' && ch <= '9')
				{
					bDigit = true;
				}
				else if(ch == '.' && bDigit != false)
				{
					nDots++;
					bDigit = false;
				}
				else
				{
					return false;
				}
			}
			return nDots == 3;
		}

		/// <summary>
		/// No packets are sent: an address in dotted form is accepted as is, and a name counts as
		/// reachable when DNS resolution returns at least one address; any exception gives false.
		/// </summary>
		public static bool Ping(string host)
		{
			try
			{
				if (IsIPAddress(host))
				{
					return true;
				}
				IPHostEntry entry = Dns.Resolve(host);
				if(entry != null && entry.AddressList != null && entry.AddressList.Length > 0)
				{		
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Saves the current capture window, captures the control to read its handle, releases it
		/// and gives capture back to the saved window.
		/// </summary>
		public static IntPtr GetHWnd(Control ctrl)
		{
			IntPtr hWndCapture = GetCapture();
			ctrl.Capture = true;
			IntPtr hwnd = dorlatoUtil.GetCapture();
			ctrl.Capture = false;
			SetCapture(hWndCapture);
			return(hwnd);
		}

		/// <summary>
		/// Turns off painting with WM_SETREDRAW; UnlockControl must follow, or the control stays
		/// frozen.
		/// </summary>
		public static void LockControl(Control ctl)
		{
			IntPtr hWnd = GetHWnd(ctl);
			if(hWnd != IntPtr.Zero)
			{
				dorlatoUtil.SendMessage(hWnd, dorlatoUtil.WM_SETREDRAW, 0, 0);
			}
		}

		public static void UnlockControl(Control ctl)
		{
			IntPtr hWnd = GetHWnd(ctl);
			if(hWnd != IntPtr.Zero)
			{
				// Painting is re-enabled first, and then RedrawWindow invalidates and erases the
				// frame and all children, so changes made while locked appear at once.
				dorlatoUtil.SendMessage(hWnd, dorlatoUtil.WM_SETREDRAW, 1, 0);
				dorlatoUtil.RedrawWindow(hWnd, 0, 0, dorlatoUtil.RDW_FRAME | dorlatoUtil.RDW_INVALIDATE | dorlatoUtil.RDW_ALLCHILDREN | dorlatoUtil.RDW_ERASE);
			}
		}

		// Logging facility not supported by PocketCSE
		public static void Log(string msg)
		{
		}

		public static bool CreateProcess(string sEXE, string sParam)
		{
			// The process handles come back through pi; both are closed right away and the result
			// of the native call is returned.
			ProcessInfo pi = new ProcessInfo();	// out parameter

			bool yResult = CreateProcess(sEXE, 
				sParam,
				IntPtr.Zero,	// no wnd handle given
				IntPtr.Zero,
				0,
				0,	// no other create-flags
				IntPtr.Zero,
				IntPtr.Zero,
				IntPtr.Zero,
				pi);
			// The process runs on; only the handles to it are released.
			CloseHandle(pi.hProcess);
			CloseHandle(pi.hThread);
			return (yResult);
		}

		/// <summary>
		/// Looks for two zero bytes in a row from start and returns the index of the second. For
		/// bytes 'a', 0, 0 at 68..70 it returns 70, so the caller decodes 2 bytes. With no such
		/// pair it returns Length - 1.
		/// </summary>
		private static int TerminationIndex(byte[] buf, int start) 
		{
			for (int i = start; i < buf.Length; i++) 
			{
				if (buf[i] == 0 && buf[i + 1] == 0) 
				{
					return i + 1;
				}
			}
			return buf.Length - 1;
		}

		/// <summary>
		/// Asks first for the handle count, then fetches the handles; each notification is read by
		/// querying its size and then filling a buffer. The Unicode text from byte 68 up to the
		/// double null is searched for appNamePart, and matching notifications are cleared.
		/// </summary>
		public static void DeleteNotificationsMatching(string appNamePart)
		{
			int iNeeded;
			// Determine how many handles to get 
			CeGetUserNotificationHandles(null, 0, out iNeeded);
			IntPtr[] curHandle = new IntPtr[iNeeded];
			// Get the handles
			CeGetUserNotificationHandles(curHandle, iNeeded, out iNeeded);
			foreach (IntPtr handle in curHandle) 
			{
				CeGetUserNotification(handle, 0, out iNeeded, null);  // Zero-length buffer.
				byte[] buf = new byte[iNeeded];
				if (CeGetUserNotification(handle, iNeeded, out iNeeded, buf)) 
				{
					int index = TerminationIndex(buf, 68);
					string strParam = Encoding.Unicode.GetString(buf, 68, index - 68);
					if (strParam.IndexOf(appNamePart) >= 0)
					{
						CeClearUserNotification(handle);
					}
				}
			}
		}

		/// <summary>
		/// GetTextHeight needs a window DC, which it takes from the hidden TreeView; that control's
		/// Font is replaced as a side effect.
		/// </summary>
		public static int GetTextHeight(Graphics gfx, Font fnt, string text, int width)
		{
			/**
			 *	NOTES   We cannot use the unamaged  gfx.MeasureString() since its word-wrapping
			 *      algorithm may differ from the funcs used to do the actual drawing ...
			 *		So we must use Win32 APIs here and not managed code.
			 */

			treDummy.Font = fnt;
			IntPtr hWnd = GetHWnd(treDummy);
			if(hWnd == IntPtr.Zero)
			{
				return 0;
			}

			IntPtr dc = GetDC(hWnd);
			if(dc == IntPtr.Zero)
			{
				return 0;  
			}

			// The starting height of 100 is only a seed: DT_CALCRECT resizes the rectangle to fit
			// the wrapped text at the given width, and that height is returned.
			Rectangle		rc = new Rectangle(0, 0, width, 100);
			IntPtr hFont = fnt.ToHfont();
			// The created HFONT is selected only for the measurement, then the old font is
			// restored before it is deleted and the DC released.
			IntPtr hOldFont = SelectObject(dc, hFont);
			DrawText(dc, text, text.Length, ref rc, DT_CALCRECT | DT_WORDBREAK);
			SelectObject(dc, hOldFont);
			DeleteObject(hFont);

			ReleaseDC(hWnd, dc);

			return rc.Height;
		}


		// register a window procedure that trap user notification messages
		public static void StartPowerEventHandler(Form frmMain, EventHandler evtOnPower, string sMsgWindowName)
		{
			// Creates the message window that waits for the message registered under
			// sMsgWindowName and gives it that name as window text. Old notifications matching the
			// name are removed, and a helper program of the same name in the Windows directory is
			// registered with CeRunAppAtEvent only when that file exists.
			gsPowerMsgWindowName = sMsgWindowName;
			wndPowerOnAlarm = new PowerOnAlarmWindow(frmMain, evtOnPower, gsPowerMsgWindowName);
			dorlatoUtil.SetWindowText(wndPowerOnAlarm.Hwnd, gsPowerMsgWindowName);
			DeleteNotificationsMatching(sMsgWindowName);
			// register the application to get the message from the system
			string sHandler = WindowsDirectory + gsPowerMsgWindowName + ".exe";
			if (System.IO.File.Exists(sHandler))
			{
				dorlatoUtil.CeRunAppAtEvent(sHandler, 11);
			}
		}

		// clean resources, and do automatic reset of scheduler
		public static void StopPowerEventHandler(string sMsgWindowName)
		{
			// Requires a prior StartPowerEventHandler; without it wndPowerOnAlarm is null and this
			// throws.
			wndPowerOnAlarm.Dispose();
			DeleteNotificationsMatching(sMsgWindowName);
		}

		// Overrides selected messages to the window procedure. When it receives a message, the ReceiveMessage(Message) 
		// function calls the window procedure specified in the base constructor.

		class PowerOnAlarmWindow : MessageWindow
		{
			/// <summary>
			/// gnMessageID holds the number RegisterWindowMessage returned for the window name;
			/// WndProc compares every message against it.
			/// </summary>
			private UInt32	gnMessageID;
			private Form	frmMain;
			private	EventHandler evtPowerOn;
			public PowerOnAlarmWindow(Form frmMain, EventHandler evtPowerOn, string sWindowName)
			{
				this.frmMain	= frmMain;
				this.evtPowerOn = evtPowerOn;
				gnMessageID = RegisterWindowMessage(sWindowName);
			}
			override protected void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
			{
				if(msg.Msg == gnMessageID)
				{
					// Invoke runs the handler on the thread that owns the main form and waits for
					// it; every message, matched or not, then goes on to the base window
					// procedure.
					frmMain.Invoke(evtPowerOn); 
				}
				base.WndProc(ref msg);
			}
		}

		public static bool RecognizeTapAndHold(Control ctl, int x, int y)
		{
			// Fill in the SHRG struct. 
			SHRGINFO shrg = new SHRGINFO();
			shrg.cbSize = (uint)Marshal.SizeOf(shrg);
			shrg.hwndClient = GetHWnd(ctl);
			shrg.x = x;
			shrg.y = y;
			shrg.dwFlags = SHRG_RETURNCMD;

			// Call the API 
			return (shrg.hwndClient != IntPtr.Zero && SHRecognizeGesture(shrg) == GN_CONTEXTMENU);
		}


		/// <summary>
		/// One InputPanel is shared by SIPEnabled and SIPTopPos.
		/// </summary>
		private static InputPanel				gxSIP			= new InputPanel();

		private static string					gsPowerMsgWindowName = "";
		private static PowerOnAlarmWindow		wndPowerOnAlarm = null;


		private static Form						frmMain			= null;
		private static MainMenu					mnuMain			= null;
		/// <summary>
		/// Never shown; GetIconHandle and GetTextHeight use it only to obtain a window handle,
		/// overwriting its ImageList and Font each time.
		/// </summary>
		private static TreeView					treDummy		= new TreeView();
		private static int						gnHiResFactor	= 0;

		private static System.Drawing.Rectangle rectMainFormBounds = new Rectangle();
		private static int gnFirstLogTickCount = 0;
		

		/// <summary>
		/// Stores the form and menu that SIPEnabled swaps; until this is called, SIPEnabled only
		/// toggles the panel.
		/// </summary>
		public static void SIPSetDummyMenu(Form frm, MainMenu mnu)
		{
			frmMain = frm;
			mnuMain = mnu;
		}

		public static bool SIPEnabled
		{
			get
			{
				return gxSIP.Enabled;
			}
			set
			{
				try
				{
					if (frmMain != null && mnuMain != null)
					{
						// When enabling, the menu is attached before the panel is shown; when
						// disabling, the panel is hidden first, then the menu is removed and the
						// form repainted. Any exception is ignored.
						if (value == true)
						{
							frmMain.Menu	= mnuMain;
							gxSIP.Enabled	= true;
						}
						else
						{
							gxSIP.Enabled	= false;
							frmMain.Menu	= null;
							frmMain.Invalidate();
						}
					}
					else
					{
						gxSIP.Enabled = value;
					}
				}
				catch
				{
				}
			}
		}

		public static int SIPTopPos
		{
			get
			{
				// The top edge of the input panel's bounds, which callers can use to keep content
				// above it.
				return gxSIP.Bounds.Top;
			}
		}

		public enum IconSize : uint 
		{
			/// <summary>
			/// IconFromExtension takes the large handle for Large (0) and the small one otherwise.
			/// </summary>
			Large = 0,
			Small = 1,
		}

		public enum DI_Flags
		{
			DI_MASK		= 1,
			DI_IMAGE	= 2,
			/// <summary>
			/// DI_NORMAL is DI_MASK and DI_IMAGE together.
			/// </summary>
			DI_NORMAL	= 3,
		}

		/// <summary>
		/// Renders the icon into an 8-bit colour DIB and a 1-bit mask DIB and writes them as a
		/// single-image .ico file in memory. The file has the header, one directory entry, the
		/// bitmap header, the default palette, the colour bits and the mask bits. The size is 32
		/// pixels at factor 2 and 16 otherwise.
		/// </summary>
		public static byte[] GetIcon(IntPtr hIcon, bool bLarge) 
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);

			// screen DC
			IntPtr hdc  = GetDC(IntPtr.Zero);

			// retrieve icon size

			int cxWidth  = HiResFactor > 1 ? 32 : 16;
			int cyHeight = HiResFactor > 1 ? 32 : 16;

			// create color and mask

			BITMAPINFOHEADER bmi = new BITMAPINFOHEADER(); 
			bmi.biCompression = 0; 
			bmi.biHeight = cyHeight; 
			bmi.biWidth = cxWidth; 
			bmi.biSize = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER));
			// Bit count 8 in the high half and one plane in the low half.
			bmi.biPlanesAndBitcount = ((8 << 16) + (1 << 0));  
			// Rows are padded to whole 32-bit words: 16 pixels at 8 bits give (128 + 31) & ~31 =
			// 128 bits, 16 bytes per row, 256 bytes in all; 32 pixels give 32 bytes per row, 1024
			// bytes.
			bmi.biSizeImage    = (uint)(((cxWidth*8+31 & ~31) >> 3) * cyHeight); 
			bmi.biXPelsPerMeter = 2834; 
			bmi.biYPelsPerMeter = 2834; 
   	            
			IntPtr ptrColor;
			IntPtr hbmColor = CreateDIBSection(hdc, bmi, 1, out ptrColor, IntPtr.Zero, 0); 

			IntPtr hdcMem   = CreateCompatibleDC(hdc);
			IntPtr hOldBmp  = SelectObject(hdcMem, hbmColor);
			DrawIconEx(hdcMem, 0, 0, hIcon, 0, 0, 0, 0, DI_Flags.DI_IMAGE);
			SelectObject(hdcMem, hOldBmp); 

			// write icon file header
			bw.Write((short)0);     // idReserved    
			bw.Write((short)1);     // idType    
			bw.Write((short)1);     // idCount

			// write icon directory entry 
            
			bw.Write((byte) cxWidth);     // bWidth
			bw.Write((byte) cyHeight);    // bHeight
			bw.Write((byte) 0);           // bColorCount
			bw.Write((byte) 0);           // bReserved
			bw.Write((ushort) 1);         // wPlanes
			bw.Write((ushort) 8);         // wBitCount
			
			// offset is the position of the entry's size field, which is patched at the end. Image
			// data begins 8 bytes later, after the size and offset fields, at 6 + 16 = 22.
			long offset = ms.Position;
			// Counts the bytes of the image data, starting with the 40-byte header and adding
			// palette, colour and mask bytes, for the size patched in at the end.
			int nBytesWritten = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
			bw.Write((int)0);		// size    
			bw.Write((int)(offset + 8));  // offset   

			// write color table
			int[] ColorTable = new int[256];
			IntPtr hPal = GetStockObject(DEFAULT_PALETTE);
			uint uColorCount = GetPaletteEntries(hPal, 0, 256, ColorTable);
			nBytesWritten += (int)uColorCount * 4;

			// write bitmap info header

			bw.Write(bmi.biSize); 
			bw.Write(bmi.biWidth); 
			// The height is doubled because an .ico image stores the colour rows followed by the
			// same number of mask rows.
			bw.Write(bmi.biHeight*2); 
			bw.Write(bmi.biPlanesAndBitcount); 
			bw.Write(bmi.biCompression); 
			bw.Write(bmi.biSizeImage); 
			bw.Write(bmi.biXPelsPerMeter); 
			bw.Write(bmi.biYPelsPerMeter); 
			bw.Write(uColorCount); 
			bw.Write(0);

			for(int nCount = 0; nCount < uColorCount; ++nCount)
			{
				// Each palette entry holds red in its lowest byte; writing bits 16, 8 and 0 in
				// turn gives blue, green, red, the order the .ico colour table uses.
				bw.Write((byte)(ColorTable[nCount] >> 16 & 0xFF));
				bw.Write((byte)(ColorTable[nCount] >> 8 & 0xFF));
				bw.Write((byte)(ColorTable[nCount] & 0xFF));
				bw.Write((byte)0);									// reserved
			}
			// write color data

			byte[] b = new byte[bmi.biSizeImage];
			Marshal.Copy(ptrColor, b, 0, (int)bmi.biSizeImage);
			bw.Write(b, 0, (int)bmi.biSizeImage);
			nBytesWritten += (int)bmi.biSizeImage;

			// create and write mask

			bmi.biPlanesAndBitcount = ((1 << 16) + (1 << 0));  
			// One bit per pixel: 16 pixels give (16 + 31) & ~31 = 32 bits, 4 bytes per row, 64
			// bytes in all; 32 pixels give 4 bytes per row, 128 bytes.
			bmi.biSizeImage    = (uint)(((cxWidth + 31 & ~31) >> 3) * cyHeight); 

			IntPtr ptrMask;
			IntPtr hbmMask = CreateDIBSection(hdc, bmi, 0, out ptrMask, IntPtr.Zero, 0); 

			hOldBmp  = SelectObject(hdcMem, hbmMask);
			DrawIconEx(hdcMem, 0, 0, hIcon, 0, 0, 0, 0, DI_Flags.DI_MASK);
			SelectObject(hdcMem, hOldBmp);     

			b = new byte[bmi.biSizeImage];
			Marshal.Copy(ptrMask, b, 0, (int)bmi.biSizeImage);
			bw.Write(b, 0, (int)bmi.biSizeImage);
			nBytesWritten += (int)bmi.biSizeImage;
			
			// write the real size
			
			bw.BaseStream.Position = offset;
			bw.Write(nBytesWritten);	// size    

			DeleteObject(hbmColor);
			DeleteObject(hbmMask);

			DeleteDC(hdcMem);
			
			ReleaseDC(IntPtr.Zero, hdc);

			byte[] aData = ms.ToArray();

			return aData;
		}


		/// <summary>
		/// Builds a managed Icon from the .ico bytes and then destroys the native handle, so the
		/// caller must not use hIcon afterwards.
		/// </summary>
		private static Icon GetManagedIcon(IntPtr hIcon) 
		{
			Icon icon =	new Icon(new System.IO.MemoryStream(GetIcon(hIcon, true)));
			DestroyIcon(hIcon);
			return icon;
		}


		// reimplementation of ExtractAssociatedIcon() using the registry

		public static Icon IconFromExtension(string Extension, IconSize Size) 
		{
	
			// Follows HKEY_CLASSES_ROOT from ".ext" to its type key and reads DefaultIcon as
			// "module,index". A missing key or value fails on a null reference and returns null,
			// as does any other exception.
			try
			{
				//Add the '.' if missing
				if(Extension[0] != '.') Extension = '.' + Extension;

				// Get the Extensions assoiciated icon
				RegistryKey xRegistryKey = Registry.ClassesRoot;
				RegistryKey xExtRegKey = xRegistryKey.OpenSubKey(Extension);
				RegistryKey xExtType = xRegistryKey.OpenSubKey(xExtRegKey.GetValue("").ToString());
				xExtRegKey.Close();

				RegistryKey xIconKey = xExtType.OpenSubKey("DefaultIcon");
				xExtType.Close();
				string xIconLocation = xIconKey.GetValue("").ToString();
				xIconKey.Close();
				string[] xIconPath = xIconLocation.Split(',');
				string sModule = xIconPath[0];
				if (HiResFactor > 1)
				{
			
					// Tries a resolution-specific module by inserting ".192." before the
					// extension, so "icons.dll" becomes "icons.192.dll", and uses it if it exists
					// as given or in the Windows directory.
					int nLastDot = sModule.LastIndexOf(".");
					string s192FileName = sModule.Substring(0, nLastDot) + ".192." + sModule.Substring(nLastDot + 1, sModule.Length - nLastDot - 1);
					if (System.IO.File.Exists(s192FileName) || System.IO.File.Exists(GetSpecialFolderPath(CSIDL.CSIDL_WINDOWS) + s192FileName))
					{
						sModule = s192FileName;
					}
					// This name is always mapped back to the plain module name, even when a file
					// with the ".192." name exists.
					if (s192FileName == @"shellresapps.192.dll")
					{
						sModule = "shellresapps.dll";
					}
				}
				else
				{
					// At factor 1 the same substitution uses ".96.".
					int nLastDot = sModule.LastIndexOf(".");
					string s96FileName = sModule.Substring(0, nLastDot) + ".96." + sModule.Substring(nLastDot + 1, sModule.Length - nLastDot - 1);
					if (System.IO.File.Exists(s96FileName) || System.IO.File.Exists(GetSpecialFolderPath(CSIDL.CSIDL_WINDOWS) + s96FileName))
					{
						sModule = s96FileName;
					}
				}

				// A location without a comma names the module's first icon.
				if (xIconPath.Length < 2)
				{
					xIconPath = new string[] { sModule, "0" };
				}


				// Extract all icons from the module and retrieve the
				// icon inside the module at the assocoiated index.
				IntPtr[] hLarge = new IntPtr[1];
				IntPtr[] hSmall = new IntPtr[1];

				// The index text is parsed as a 16-bit integer; a non-numeric index throws and
				// gives null.
				ExtractIconEx(sModule, Convert.ToInt16(xIconPath[1]), hLarge, hSmall, 1);
				

				return GetManagedIcon((0 == Size) ? hLarge[0] : hSmall[0]);
			} 
			catch(Exception)
			{
				return null;
			}
		}
	}
}

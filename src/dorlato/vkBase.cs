using System;

namespace dorlato
{
	/// <summary>
	/// The visual key engine behind vkPanel: turns clicks on a picture into a password. Each click
	/// falls into a cell of a CellSize grid, shifted for its click number so that the defining
	/// click lies in the middle of its cell; the cell is written as two printable characters,
	/// shifted in the alphabet by the click's alpha offset.
	/// </summary>
	public class vkBase
	{
		public enum tVKMode
		{
			vkmLogin,
			vkmDefine,
			vkmVerify
		};

		public enum tPWDMode
		{
			pmViskey,
			pmAlpha,
			pmPIN
		};

		public struct TvkPoint
		{
			public int X;
			public int Y;
		}

		public struct tVisKeyInfo
		{
			public short nCellSize;
			public byte yClickHint;
			public byte yClickSound;
			public byte yFastLogin;
			public int nIdentifier;
			public int nVersion;
			public byte[] abPassword;
			public byte[] abCryptPassword;
			public TvkPoint[] xAlphaOffset;
			public TvkPoint[] xOffset;
		}

		// printable characters from '!' to '~'; the space is left out, since passwords are
		// padded with it
		private const int FIRST_CHAR = 0x21;
		private const int CHAR_COUNT = 94;
		private const int MAX_OFFSET_LEN = 16;

		private tVKMode gxMode = tVKMode.vkmDefine;
		private tPWDMode gxPWDMode = tPWDMode.pmViskey;
		private int gnCellSize = 30;
		private int gnClickCount = 0;
		private string gsPassword = "";
		private TvkPoint[] axOffset = new TvkPoint[MAX_OFFSET_LEN];
		private TvkPoint[] axAlphaOffset = new TvkPoint[MAX_OFFSET_LEN];
		private Random xRandom = new Random();

		public tVKMode Mode
		{
			get { return gxMode; }
			set { gxMode = value; }
		}

		public tPWDMode PWDMode
		{
			get { return gxPWDMode; }
			set { gxPWDMode = value; }
		}

		public string Password
		{
			get { return gsPassword; }
		}

		public int ClickCount
		{
			get { return gnClickCount; }
		}

		public int CellSize
		{
			get { return gnCellSize; }
		}

		// two characters a click: MaxPwdLen + 1 clicks fill MaxAlphaPwdLen characters
		public int MaxPwdLen
		{
			get { return MAX_OFFSET_LEN - 1; }
		}

		public int MaxAlphaPwdLen
		{
			get { return 2 * MAX_OFFSET_LEN; }
		}

		public int MaxOffsetLen
		{
			get { return MAX_OFFSET_LEN; }
		}

		public void Click(int x, int y)
		{
			int n = gnClickCount;
			if (gxMode == tVKMode.vkmDefine)
			{
				axOffset[n].X = Modulo(gnCellSize / 2 - x, gnCellSize);
				axOffset[n].Y = Modulo(gnCellSize / 2 - y, gnCellSize);
				axAlphaOffset[n].X = xRandom.Next(CHAR_COUNT);
				axAlphaOffset[n].Y = xRandom.Next(CHAR_COUNT);
			}
			int nColumn = (x + axOffset[n].X) / gnCellSize;
			int nRow = (y + axOffset[n].Y) / gnCellSize;
			gsPassword += (char)(FIRST_CHAR + (nColumn + axAlphaOffset[n].X) % CHAR_COUNT);
			gsPassword += (char)(FIRST_CHAR + (nRow + axAlphaOffset[n].Y) % CHAR_COUNT);
			gnClickCount++;
		}

		/// <summary>
		/// Forgets the clicks and the password; the offsets stay for the verification.
		/// </summary>
		public void Reset()
		{
			gnClickCount = 0;
			gsPassword = "";
		}

		public void AssignVisKeyInfo(tVisKeyInfo xInfo, tVKMode xMode)
		{
			gnCellSize = xInfo.nCellSize;
			Array.Copy(xInfo.xOffset, axOffset, MAX_OFFSET_LEN);
			Array.Copy(xInfo.xAlphaOffset, axAlphaOffset, MAX_OFFSET_LEN);
			gxMode = xMode;
		}

		public void GetOffsets(tVisKeyInfo xInfo)
		{
			Array.Copy(axOffset, xInfo.xOffset, MAX_OFFSET_LEN);
			Array.Copy(axAlphaOffset, xInfo.xAlphaOffset, MAX_OFFSET_LEN);
		}

		private static int Modulo(int a, int b)
		{
			return ((a % b) + b) % b;
		}
	}
}

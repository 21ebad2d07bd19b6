/*
 * Encrypts and decrypts files in 32768-byte chunks through the native Encrypt and Decrypt
 * routines, and shows itself meanwhile as a progress strip docked at the bottom of its parent
 * form. The constructor turns the password into a fixed 32-byte key. encrypt writes a 16-byte
 * header (extension tag, original length, configuration identifier) and then the encrypted data,
 * padded to a multiple of 32 bytes. decrypt checks that header and trims the padding using the
 * stored length. Both loops call Application.DoEvents, so btnCancel_Click can set
 * glCancelEncryption while they run, and both finish by copying timestamps through
 * SetAllTimeValues and optionally deleting the input.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using dorlato;


namespace visCrypt
{
    public class FileCryptor : Panel
    {
        private const string dllfile = @".\visCrypt.dll";

        /// <summary>
        /// Works on abData in place, since the callers write abBuffer straight after the call; the
        /// callers always pass the whole buffer as 32768 / 32 = 1024 key-sized blocks, whatever
        /// number of bytes was actually read.
        /// </summary>
        [DllImport(dllfile)]
        public static extern int Encrypt(byte[] abData, int iBlockCount, byte[] abKey);

        [DllImport(dllfile)]
        public static extern int Decrypt(byte[] abData, int iBlockCount, byte[] abKey);

        /// <summary>
        /// Returns -1 when the file cannot be opened; SetAllTimeValues then reads the error code,
        /// which needs SetLastError.
        /// </summary>
        [DllImport(dllfile, SetLastError = true)]
        public static extern IntPtr GetFileHandle(string sFile);

        [DllImport(dllfile)]
        public static extern void FreeFileHandle(IntPtr hFile);

        /// <summary>
        /// Each time argument is the 8-byte image built by the nested FILETIME class.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        internal static extern bool SetFileTime(
                    IntPtr hFile, byte[] lpCreationTime, byte[] lpLastAccessTime,
                                  byte[] lpLastWriteTime);
        
        /// <summary>
        /// Passed to IsCryptable as the exception to its refusal rules; may be null.
        /// </summary>
        private string gsExclude = null;
        public string CryptExtension
        {
            get { return gsExtension; }
        }
        /// <summary>
        /// Tag written into the first three header bytes and appended as the encrypted file's
        /// extension; decrypt compares only those three bytes with it.
        /// </summary>
        private string gsExtension = "VCY";
        private string sPassword = "";
        private byte[] abPassword;
        /// <summary>
        /// Changed only by btnCancel_Click, which sets it from the Yes/No answer, and polled once
        /// per block by both loops.
        /// </summary>
        private bool glCancelEncryption = false;
        /// <summary>
        /// Width reserved at the right of the bar and the label; at 0 they span the whole panel.
        /// </summary>
        private int iButtonWidth = 0;
        /// <summary>
        /// Panel height scaled by dorlatoUtil.HiResFactor; DockBottom splits it between the bar and
        /// the label.
        /// </summary>
        private int iHeight = 30 * dorlatoUtil.HiResFactor;
        private int iHeaderLength = 16;
        /// <summary>
        /// Key length, and also the unit to which the last encrypted block is padded.
        /// </summary>
        private int iPasswordLength = 32;
        /// <summary>
        /// Stored in header bytes 8-11; decrypt refuses files whose stored value differs.
        /// </summary>
        private int nCryptIdentifier;
        private int iBlockSize = 32768;
        private ProgressBar pbProgress;
        private Label lblFilename;

        public FileCryptor(string Password, Form frmParent, string sExclude, int nIdentifier)
        {			
            this.Height = iHeight;
            this.Parent = frmParent;
            // Pads with spaces to 32 characters; a longer password keeps only its first 32
            // characters, and a null one throws here.
            sPassword = Password.PadRight(iPasswordLength, ' ');
            abPassword = new byte[iPasswordLength];
            for (int i = 0; i < iPasswordLength; i++)
            {
                // The cast keeps only the low 8 bits of each char, so characters above U+00FF give
                // the same key byte as some lower character.
                abPassword[i] = (byte)sPassword[i];
            }
            nCryptIdentifier = nIdentifier;
            gsExclude = sExclude;

            pbProgress = new ProgressBar();
            pbProgress.Parent = this;
            
            lblFilename = new Label();
            lblFilename.ForeColor = System.Drawing.Color.Black;
            lblFilename.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            lblFilename.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);            
            lblFilename.Parent = this;
            
            // Any size change re-runs DockBottom, so the strip stays pinned to the parent's bottom
            // edge at full width.
            this.Resize += new System.EventHandler(FileCryptor_Resize);
		}

		/// <summary>
		/// Needs Parent to be set. The top half of the panel goes to the bar and the rest to the
		/// label: a height of 30 splits 15/15, while 45 splits 22/23.
		/// </summary>
		public void DockBottom()
		{
            Location = new System.Drawing.Point(0, this.Parent.ClientSize.Height - this.Height);
			Width = this.Parent.ClientSize.Width;
			pbProgress.Bounds = new System.Drawing.Rectangle(0, 0, this.Width - iButtonWidth, this.Height / 2);
			lblFilename.Bounds = new System.Drawing.Rectangle(0, this.Height / 2, this.Width - iButtonWidth, this.Height  - this.Height / 2 );
		}

		private void FileCryptor_Resize(object sender, EventArgs e)
		{
			DockBottom();
			this.Refresh();
		}

		/// <summary>
		/// Asks for confirmation and stores the answer here and on the owning frmMain or frmLogin,
		/// whichever the parent is. Answering No clears an earlier cancel. A running loop sees the
		/// flag because it calls Application.DoEvents after each block.
		/// </summary>
		public void btnCancel_Click(Object sender, EventArgs e)
		{
			DialogResult dlgResult = dorlatoUtil.MsgBox(dorlatoLocalization.Get("FileCryptor", "CancelAction"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            glCancelEncryption = (dlgResult == DialogResult.Yes);
            frmMain frmMainParent = this.Parent as frmMain;
            if (frmMainParent != null)
            {
                frmMainParent.glCancelEncryption = (dlgResult == DialogResult.Yes);
                return;
            }
            frmLogin frmLoginParent = this.Parent as frmLogin;
            if (frmLoginParent != null)
            {
                frmLoginParent.glCancelEncryption = (dlgResult == DialogResult.Yes);
            }
		}

		private void ShowBar(int iSize)
		{
			pbProgress.Minimum = 0;
			// The maximum is the file's byte count, so the loops can pass byte totals straight to
			// SetProgressValue.
			pbProgress.Maximum = iSize;
			pbProgress.Visible = true;
			lblFilename.Visible = true;
            this.Visible = true;
            this.BringToFront();
            SetProgressValue(0);
            lblFilename.Refresh();
        }

		private void SetProgressValue(int value)
		{
			 // The value must lie within the 0..Maximum range set by ShowBar, which is why callers
			 // pass byte counts no larger than the file size.
			 pbProgress.Value = value;
		}

		/// <summary>
		/// Joins the path and name as the callers do, but adds no second backslash when sPath is
		/// the root. A missing file yields 0, which encrypt rejects as empty. The length is
		/// narrowed to int.
		/// </summary>
		private int GetFileSize(string sPath, string sFile)
		{
            FileInfo myLargeFile;
            if (sPath == "\\")
            {
                myLargeFile = new FileInfo( sPath + sFile);
            }
            else
            {
                myLargeFile = new FileInfo( sPath + "\\" + sFile);
            }

            if (myLargeFile.Exists == true)
            {
                return (int)myLargeFile.Length;

            }
			return 0;

		}

		/// <summary>
		/// Refuses the exclude path itself, and any path that contains the Windows folder or is
		/// shorter than two characters. Such a path is still allowed when sExclude is non-null and
		/// the upper-cased path contains sExclude, as given, after its first character.
		/// </summary>
		public static bool IsCryptable(string sNames, string sExclude)
		{
			string sWindir = dorlatoUtil.GetSpecialFolderPath(dorlatoUtil.CSIDL.CSIDL_WINDOWS).ToUpper();

			// Dropping a trailing backslash lets the Windows folder itself, written without one,
			// match as well.
			if (sWindir.LastIndexOf("\\") == sWindir.Length - 1)
				sWindir = sWindir.Substring(0, sWindir.Length - 1);

			// Path.GetFullPath resolves both sides, so relative and absolute spellings of the same
			// path compare equal.
			if (sExclude != null && Path.GetFullPath(sNames) == Path.GetFullPath(sExclude))
				return false;

			if ((sNames.ToUpper().IndexOf(sWindir) >= 0) || (sNames.Length < 2))
			{
				if (sExclude != null)
				{
					if (sNames.ToUpper().IndexOf(sExclude) > 0)
					{
						return true;
           			}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
            return true;
		}

        /// <summary>
        /// Rounds the size up to 2048-byte clusters and always adds at least part of one: 5000
        /// bytes needs 5000 + (2048 - 904) = 6144, and 4096 bytes also needs 6144. The free space
        /// available to the caller must be strictly larger.
        /// </summary>
        private bool yEnoughFreeSpace(string sDir, long lFileSize)
        {
            long clusterSize = 2048;
            long requiredBytes = lFileSize + (clusterSize - lFileSize % clusterSize);
            ulong ulFreeBytesAvailable = 0;

            ulong ulTotalBytes;
            ulong ulTotalFreeBytes;
            dorlatoUtil.GetDiskFreeSpaceEx(sDir, out ulFreeBytesAvailable, out ulTotalBytes, out ulTotalFreeBytes);

            if ((long)ulFreeBytesAvailable > requiredBytes)
                return true;
            return false;
        }

		/// <summary>
		/// Returns the full path of the restored file, or an empty string after any reported error
		/// or a cancel. The output takes the input name minus its last extension, sits in the same
		/// folder and overwrites any existing file.
		/// </summary>
		public string decrypt(string sPath, string sFile)
		{
			string sInFile = sPath + "\\" + sFile;

			string sIdentifier = "   ";
			byte[] abBuffer = new byte[iBlockSize];
			byte[] abHeader = new byte[iHeaderLength];
			FileStream OutFile = null;
			FileStream InFile = null;

			int lReadLength = 0;
			int lOrgFileLength = 0;
			int nIdentifier = 0;

			// Full size of the encrypted file, header included; used as the progress maximum.
			int lCryptFileLength = GetFileSize(sPath, sFile);

            try
            {
                InFile = new FileStream(sInFile, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NoFileOpenPossible"), sFile));
                return "";
            }

			// The header is read first, so the loop below starts at the encrypted data.
			InFile.Read(abHeader, 0, iHeaderLength);
			sIdentifier = Encoding.ASCII.GetString(abHeader, 0, 3);
			
			if (sIdentifier != this.gsExtension)
			{
				InFile.Close();
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "FileCorrupt"), sFile));
                return "";
			}
			         
			// Reassembles the little-endian fields that encrypt wrote: bytes 4-7 hold the original
			// length, bytes 8-11 the identifier.
			lOrgFileLength = abHeader[4] + (abHeader[5] << 8) + (abHeader[6] << 16) + (abHeader[7] << 24);
			nIdentifier = abHeader[8] + (abHeader[9] << 8) + (abHeader[10] << 16) + (abHeader[11] << 24);

            if (nIdentifier != nCryptIdentifier)
            {
                InFile.Close();
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "WrongConfig"), sFile));

                return "";
            }
            // Checks room for the original length, not for the padded encrypted length.
            if (!yEnoughFreeSpace(sPath, lOrgFileLength))
            {
                InFile.Close();
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NotEnoughSpaceDecrypt"), sFile));
                return "";
            }
            lblFilename.Text = sFile;
            string sOutFile = sPath + "\\" + sFile.Substring(0, sFile.LastIndexOf("."));
            try
            {
                OutFile = new FileStream(sOutFile, FileMode.Create);
            }
            catch
            {
                InFile.Close();
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NoFileCreatePermission"), sFile.Substring(0, sFile.LastIndexOf("."))));
                return "";
            }

			ShowBar(lCryptFileLength);
			
			lReadLength = InFile.Read(abBuffer, 0, abBuffer.Length);
			int lReadFileLength = lReadLength;

			while (lReadLength > 0)
			{
				if (glCancelEncryption)
				{
					InFile.Close();
                    OutFile.Close();
                    System.IO.File.Delete(sOutFile);
					this.Visible = false;
					return "";
				}

				Decrypt(abBuffer, iBlockSize / iPasswordLength, abPassword);

				// While the running total stays within the original length, every byte read is
				// output. Once the total passes it, the block ends in padding, so only the
				// original length modulo 32768 is written: a 100-byte file stored as 128 bytes
				// reads 128 here, 128 > 100, so 100 bytes are written.
				if (lReadFileLength <= lOrgFileLength)
				{
					OutFile.Write(abBuffer, 0, lReadLength);
				}
				else
				{
					OutFile.Write (abBuffer, 0, lOrgFileLength % iBlockSize);
				}

				lReadLength = InFile.Read(abBuffer, 0, iBlockSize);
                lReadFileLength += lReadLength;

				SetProgressValue(lReadFileLength);
                // Lets the UI repaint and handle a cancel click between blocks.
                Application.DoEvents();
			}
			
			SetProgressValue(lCryptFileLength);
			InFile.Close();
            OutFile.Close();
            //Copy time attributes from crypt file
            FileInfo cryptfi = new FileInfo(sInFile);
            // The times come from the encrypted file before the optional delete below, so the
            // restored file carries the encrypted file's dates.
            SetAllTimeValues(sOutFile, cryptfi.CreationTime, cryptfi.LastAccessTime, cryptfi.LastWriteTime);
            try
            {
                // The input is deleted only after the output is closed and stamped, so a failed
                // delete leaves both files in place.
                if (Config.DeleteOrgFileAfterCrypt)
                {
                    System.IO.File.Delete(sInFile);
                }
            }
            catch
            {
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NoInputFileDelete"), sFile));
            }
            this.Visible = false;
            return sOutFile;
        }

        /// <summary>
        /// Holds a Windows FILETIME as 8 bytes in machine byte order and converts implicitly to
        /// byte[], so an instance can be passed straight to SetFileTime. dwLowDateTime and
        /// dwHighDateTime read and write the 4-byte halves at offsets 0 and 4.
        /// </summary>
        private class FILETIME
        {
            private byte[] m_data;
            public FILETIME(long FileTime)
            {
                m_data = BitConverter.GetBytes(FileTime);
            } // end constructor

            public FILETIME()
            {
                m_data = new byte[8];
            }

            public uint dwLowDateTime
            {
                get { return BitConverter.ToUInt32(m_data, 0); }
                set { Buffer.BlockCopy(BitConverter.GetBytes(value), 0,
                            m_data, 0, 4);
                }
            }

            public uint dwHighDateTime
            {
                get { return BitConverter.ToUInt32(m_data, 4); }
                set
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(value), 0,
                                m_data, 4, 4);
                }
            }

            /// <summary>
            /// Hands out the internal array itself, so later writes through the properties are
            /// visible in it.
            /// </summary>
            public static implicit operator byte[](FILETIME f)
            {
                return f.m_data;
            }
        }

        /// <summary>
        /// Validates the path, opens it through GetFileHandle, sets all three times, then releases
        /// the handle. Validation errors and an invalid handle throw before any handle is held. A
        /// failed SetFileTime is only reported, and the handle is still freed.
        /// </summary>
        public static void SetAllTimeValues(string path, System.DateTime creationTime,
                  System.DateTime lastAccessTime, System.DateTime lastWriteTime)
        {
            if (path == null)
                throw new ArgumentNullException();

            // 260 characters is the Windows MAX_PATH limit.
            if (path.Length > 260)
                throw new System.IO.PathTooLongException();

            if (path.Trim().Length == 0)
                throw new ArgumentException();

           IntPtr hFile = GetFileHandle(path);

            // -1 is the invalid handle value. Win32 errors 2 and 3 mean file not found and path
            // not found; any other code becomes a generic exception that carries the code.
            if (hFile == (IntPtr)(-1))
            {
                int lasterror = Marshal.GetLastWin32Error();
                if (lasterror == 2 || lasterror == 3)//file not found
                    throw new System.IO.FileNotFoundException();
                else
                    throw new Exception("Unmanaged Error: " + lasterror);
            }

            // ToFileTime converts local times into 100-nanosecond ticks since 1601 UTC, the unit
            // FILETIME holds.
            FILETIME fCreationTime = new FILETIME(creationTime.ToFileTime());
            FILETIME fLastAccessTime = new FILETIME(lastAccessTime.ToFileTime());
            FILETIME fLastWriteTime = new FILETIME(lastWriteTime.ToFileTime());
            
            bool result = SetFileTime(hFile, fCreationTime, fLastAccessTime, fLastWriteTime);
            if (result == false)
            {
                dorlatoUtil.MsgBoxErr(dorlatoLocalization.Get("FileCryptor", "SetFileTimeFailed"));
            }

            FreeFileHandle(hFile);
        }

		/// <summary>
		/// Writes the input name plus "." and gsExtension beside the input and returns that path,
		/// or an empty string after a reported error or a cancel. Refuses paths that fail
		/// IsCryptable, empty or missing files, and disks without room for the data plus the
		/// header.
		/// </summary>
		public string encrypt(string sPath, string sFile)
		{
			string sInFile = sPath + "\\" + sFile;

			byte[] abHeader = new byte[iHeaderLength];
			byte[] abBuffer = new byte[iBlockSize];
			int lCryptFileLength = GetFileSize(sPath, sFile);
			FileStream InFile = null;
			FileStream OutFile = null;

			if (!IsCryptable(sInFile, gsExclude))
			{
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NoEmptyFileEncrypt"), sFile));
                return "";
			}

			if (lCryptFileLength == 0)
			{
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NoEmptyFileEncrypt"), sFile));
                return "";
            }

			if (!yEnoughFreeSpace(sPath, lCryptFileLength + iHeaderLength))
            {
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NotEnoughSpaceEncrypt"), sFile));
                return "";
            }
			
            try
            {
                InFile = new FileStream(sInFile, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NoFileOpenPossible"), sFile));
                return "";
            }

            string sOutFile = sPath + "\\" + sFile + "." + gsExtension;
            try
            {
                OutFile = new FileStream(sOutFile, FileMode.Create);
            }
            catch
            {
                InFile.Close();
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NoFileOpenPossible"), sFile + "." + gsExtension));
                return "";
            }
            lblFilename.Text = sFile;
            ShowBar(lCryptFileLength);
            // Header layout: bytes 0-2 hold the ASCII extension, byte 3 stays zero, bytes 4-7 the
            // original length and bytes 8-11 nCryptIdentifier (both little-endian), and bytes
            // 12-15 zero.
            Encoding.ASCII.GetBytes(gsExtension, 0, 3, abHeader, 0);
            abHeader[4] = (byte)(lCryptFileLength);
            abHeader[5] = (byte)(lCryptFileLength >> 8);
            abHeader[6] = (byte)(lCryptFileLength >> 16);
            abHeader[7] = (byte)(lCryptFileLength >> 24);
            abHeader[8] = (byte)(nCryptIdentifier);
            abHeader[9] = (byte)(nCryptIdentifier >> 8);
            abHeader[10] = (byte)(nCryptIdentifier >> 16);
            abHeader[11] = (byte)(nCryptIdentifier >> 24);
            abHeader[12] = (byte)(0);
            abHeader[13] = (byte)(0);
            abHeader[14] = (byte)(0);
            abHeader[15] = (byte)(0);

            OutFile.Write(abHeader, 0, abHeader.Length);
            int iReadLength = InFile.Read(abBuffer, 0, abBuffer.Length);
            int iReadFileLength = iReadLength;
            // Loops while the total read is at most the file length. When the total equals the
            // length, it is raised by one to mark the final block, which is written once and ends
            // the loop. Example: a 40000-byte file reads 32768, writes that block, then reads 7232
            // for a total of 40000; the next pass marks it final and writes 7232 bytes, already a
            // multiple of 32.
            while (iReadFileLength <= lCryptFileLength)
            {
                if (glCancelEncryption)
                {
                    InFile.Close();
                    OutFile.Close();
                    System.IO.File.Delete(sOutFile);
                    this.Visible = false;
                    return "";
                }

                if (iReadFileLength == lCryptFileLength) iReadFileLength++;

                Encrypt(abBuffer, iBlockSize / iPasswordLength, abPassword);

                if (iReadFileLength == (lCryptFileLength + 1))
                {
                    // The final block is written rounded up to a multiple of 32: with 100 bytes
                    // read, 100 % 32 = 4, so 100 + 28 = 128 bytes are written, the extra being
                    // whatever the encrypted buffer holds past the data.
                    if (iReadLength % iPasswordLength == 0)
                    {
                        OutFile.Write(abBuffer, 0, iReadLength);
                    }
                    else
                    {
                        OutFile.Write(abBuffer, 0, iReadLength + (iPasswordLength - iReadLength % iPasswordLength));
                    }
                }
                else
                {
                    // A non-final block is always written whole, then the next chunk is read into
                    // the same buffer.
                    OutFile.Write(abBuffer, 0, iBlockSize);
                    iReadLength = InFile.Read(abBuffer, 0, iBlockSize);
                    iReadFileLength = iReadFileLength + iReadLength;

                    // Progress changes only at exact multiples of 32768; the final value is set
                    // after the loop.
                    if (iReadFileLength % iBlockSize == 0)
                    {
                        SetProgressValue(iReadFileLength);
                    }

                }
                Application.DoEvents();

            }

            SetProgressValue(lCryptFileLength);
            InFile.Close();
            OutFile.Close();
            ///==============================================
            ///Pass file date and time to encrypted file
            ///==============================================
            this.Visible = false;
            // The times are read from the plaintext before the optional delete below, so the
            // encrypted file keeps the original's dates.
            FileInfo fi = new FileInfo(sInFile);
            SetAllTimeValues(sOutFile, fi.CreationTime, fi.LastAccessTime, fi.LastWriteTime);
            try
            {
                if (Config.DeleteOrgFileAfterCrypt)
                {
                    System.IO.File.Delete(sInFile);
                }
            }
            catch
            {
                dorlatoUtil.MsgBoxErr(String.Format(dorlatoLocalization.Get("FileCryptor", "NoInputFileDelete"), sFile));
            }
            return sOutFile;
        }

    }
}

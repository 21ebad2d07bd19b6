/*
 * Checks the static helpers of frmMain and the license helpers of dorlato. It covers size texts
 * and shortened folder headers, the lock test, logging that obeys its setting, the registration
 * message and the trial check.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class HelperTests : ProgramTest
	{
		[Fact]
		public void SizesAndFolderHeadersAreShortenedForPeople()
		{
			Assert.Equal("1023 Byte", frmMain.MakeFileSizeString(1023));
			// Expected values are formatted the same way, so the test holds in any culture.
			Assert.Equal((2.5).ToString("0.0") + " KB", frmMain.MakeFileSizeString(2560));
			Assert.Equal((3.0).ToString("0.0") + " MB", frmMain.MakeFileSizeString(3 * 1024 * 1024));

			Form frm = new Form();
			Label lbl = new Label();
			string sDir = @"\My Documents\Personal\Letters\2007\Insurance";
			string sHeader = frmMain.GetDirHeader(frm, sDir, 100, lbl.Font);
			Assert.StartsWith("...", sHeader);
			Assert.EndsWith("Insurance", sHeader);
			// The shortened header really fits the 100 pixels it was given.
			Assert.True(frm.CreateGraphics().MeasureString(sHeader, lbl.Font).Width <= 100);
			Assert.Equal(@"\a", frmMain.GetDirHeader(frm, @"\a", 100, lbl.Font));
		}

		[Fact]
		public void AFileHeldOpenCountsAsLocked()
		{
			string sFile = MakeFile("open.txt", 10);
			// Another handle open with read sharing makes the exclusive read-write open fail.
			using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.Read))
				Assert.True(frmMain.IsFileLocked(sFile));
			Assert.False(frmMain.IsFileLocked(sFile));
			// A missing file is not locked.
			Assert.False(frmMain.IsFileLocked(sFile + ".gone"));
		}

		[Fact]
		public void LinesAreLoggedOnlyWhenLoggingIsOn()
		{
			frmMain.AddLogging("first");
			// Logging starts off, so nothing was written and no log file exists.
			Assert.False(File.Exists(Config.LogFile));
			Config.EnableLogging = true;
			frmMain.AddLogging("second");
			frmMain.AddLogging("third");
			string[] asLines = File.ReadAllLines(Config.LogFile);
			Assert.Equal(2, asLines.Length);
			Assert.EndsWith(" second", asLines[0]);
			Assert.StartsWith(DateTime.Now.ToShortDateString(), asLines[1]);
		}

		[Fact]
		public void RegistrationShowsTheDeviceID()
		{
			new frmMain("").DoRegistration(false);

			string sID = dorlatoSystemInfo.GetDeviceID();
			Assert.Matches(new Regex("^[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}$"), sID);
			Assert.Contains("Device ID: " + sID, lstMessages.Single());
		}

		[Fact]
		public void TheTrialEndsThirtyDaysAfterTheFirstStart()
		{
			// with a full-length program ID the device ID plays no part: the key is the base ID
			string sSubKey = @"CLSID\{81234AF2-6500-4294-8C70-08AF14CDF6D4}";
			// The key is removed before and after the test, so every run begins as a first start
			// and leaves no key behind.
			Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(sSubKey, false);
			try
			{
				Assert.True(dorlatoUtil.ValidTrialVersion("00000000-0000-0000-0000-000000000000"));
				Assert.True(dorlatoUtil.ValidTrialVersion("00000000-0000-0000-0000-000000000000"));
				using (Microsoft.Win32.RegistryKey xKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sSubKey, true))
					xKey.SetValue("", DateTime.Now.AddDays(-1).Ticks.ToString());
				Assert.False(dorlatoUtil.ValidTrialVersion("00000000-0000-0000-0000-000000000000"));
			}
			finally
			{
				Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(sSubKey, false);
			}
		}
	}
}

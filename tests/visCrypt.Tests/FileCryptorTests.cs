/*
 * Checks FileCryptor against a password defined in the test folder. It covers the layout of an
 * encrypted file and the round trip back, the refusal of foreign and damaged files and of the
 * settings file, where the progress control sits, and the password check against the settings
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class FileCryptorTests : ProgramTest
	{
		/// <summary>
		/// Prepares a login form the way frmMain_Load does after the password is defined, so its
		/// crypt password and identifier can be used.
		/// </summary>
		private frmLogin LoggedIn()
		{
			frmLogin frm = DefineTextPassword(new frmLogin(null), PASSWORD);
			frm.vkMode = vkBase.tVKMode.vkmLogin;
			frm.RefreshVkData();
			return frm;
		}

		[Fact]
		public void EncryptWritesHeaderAndTimesAndDecryptsByteForByte()
		{
			frmLogin frm = LoggedIn();
			string sFile = MakeFile("data.bin", 70000);
			byte[] abOrg = File.ReadAllBytes(sFile);
			DateTime dtWrite = new DateTime(2020, 5, 17, 10, 30, 0);
			File.SetLastWriteTime(sFile, dtWrite);

			FileCryptor xCrypt = new FileCryptor(frm.GetCryptPassword(), frm, Config.ConfFile, frm.GetCryptIdentifier());
			string sCrypted = xCrypt.encrypt(sTempDir, "data.bin");

			Assert.Equal(sTempDir + "\\data.bin.VCY", sCrypted);
			Assert.False(File.Exists(sFile));
			byte[] abCrypted = File.ReadAllBytes(sCrypted);
			// The file is a 16-byte header followed by a body one 16-byte block longer than the
			// data: 70000 is already a multiple of 16, yet the body is 70016 bytes.
			Assert.Equal(16 + 70016, abCrypted.Length);
			// Header bytes 0 to 2 hold "VCY", bytes 4 to 7 the original length and bytes 8 to 11
			// the crypt identifier.
			Assert.Equal("VCY", System.Text.Encoding.ASCII.GetString(abCrypted, 0, 3));
			Assert.Equal(70000, BitConverter.ToInt32(abCrypted, 4));
			Assert.Equal(frm.GetCryptIdentifier(), BitConverter.ToInt32(abCrypted, 8));
			Assert.NotEqual(abOrg.Take(32), abCrypted.Skip(16).Take(32));
			Assert.Equal(dtWrite, File.GetLastWriteTime(sCrypted));

			string sDecrypted = new FileCryptor(frm.GetCryptPassword(), frm, Config.ConfFile, frm.GetCryptIdentifier()).decrypt(sTempDir, "data.bin.VCY");

			Assert.Equal(abOrg, File.ReadAllBytes(sDecrypted));
			Assert.Equal(dtWrite, File.GetLastWriteTime(sDecrypted));
			// No message beyond the first one was reported.
			Assert.Empty(lstMessages.Skip(1));
		}

		[Fact]
		public void DecryptRefusesAnotherSettingsFileAndForeignFiles()
		{
			frmLogin frm = LoggedIn();
			MakeFile("a.txt", 100);
			// Encrypted with an identifier one higher than the login's, so it looks like a file of
			// another settings file.
			new FileCryptor(frm.GetCryptPassword(), frm, Config.ConfFile, frm.GetCryptIdentifier() + 1).encrypt(sTempDir, "a.txt");
			MakeFile("b.txt.VCY", 100);
			FileCryptor xCrypt = new FileCryptor(frm.GetCryptPassword(), frm, Config.ConfFile, frm.GetCryptIdentifier());
			lstMessages.Clear();

			Assert.Equal("", xCrypt.decrypt(sTempDir, "a.txt.VCY"));
			Assert.Equal("", xCrypt.decrypt(sTempDir, "b.txt.VCY"));

			Assert.Equal(new[] { "The file a.txt.VCY was encrypted with another settings file.",
				"The file b.txt.VCY is no encrypted visCrypt file or is damaged." }, lstMessages);
			// A refused file is not written back in plain form.
			Assert.False(File.Exists(Path.Combine(sTempDir, "a.txt")));
		}

		[Fact]
		public void TheSettingsFileIsNeverEncrypted()
		{
			frmLogin frm = LoggedIn();
			FileCryptor xCrypt = new FileCryptor(frm.GetCryptPassword(), frm, Config.ConfFile, frm.GetCryptIdentifier());

			Assert.Equal("", xCrypt.encrypt(sTempDir, "visCrypt.conf"));
			Assert.True(File.Exists(Config.ConfFile));
		}

		[Fact]
		public void TheProgressLiesAtTheBottomOfTheFormsClientArea()
		{
			frmLogin frm = LoggedIn();
			frm.Show();
			FileCryptor xCrypt = new FileCryptor(frm.GetCryptPassword(), frm, Config.ConfFile, frm.GetCryptIdentifier());

			xCrypt.DockBottom();

			Assert.True(frm.ClientRectangle.Contains(xCrypt.Bounds));
			Assert.Equal(frm.ClientSize.Height, xCrypt.Bottom);
		}

		[Fact]
		public void PasswordIsCheckedAgainstTheSettingsFile()
		{
			frmLogin frm = LoggedIn();

			Assert.True(frm.myVkPanel.PasswordOK(PASSWORD));
			Assert.False(frm.myVkPanel.PasswordOK("secret2"));

			// a password longer than the settings file's block is read back as it was written
			string sLong = "abcdefghij0123456789abcdefghij0123456789";
			// The new password is defined through a second login form; RefreshVkData makes the
			// first form read the new definition.
			DefineTextPassword(new frmLogin(null), sLong);
			frm.RefreshVkData();
			Assert.True(frm.myVkPanel.PasswordOK(sLong));
		}
	}
}

/*
 * Runs frmMain end to end on a temporary folder. It covers first start and login, a file or folder
 * given as an argument, cancelling, the menu operations, settings and the other forms, and a
 * password change. Forms that open modally or later are handled by callbacks registered with
 * OnForm before the action that shows them.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class MainTests : ProgramTest
	{
		private static MenuItem MenuEntry(frmMain frm, string sName)
		{
			return Field<MenuItem>(frm, sName);
		}

		private static string[] ListedNames(frmMain frm)
		{
			return Field<ListView>(frm, "lvwFiles").Items.Cast<ListViewItem>().Select(xItem => xItem.Text).ToArray();
		}

		private static void Select(frmMain frm, string sName)
		{
			Field<ListView>(frm, "lvwFiles").Items.Cast<ListViewItem>().First(xItem => xItem.Text == sName).Selected = true;
		}

		/// <summary>
		/// Defines the password and points the remembered folder at the test folder. It then shows
		/// the form, whose Load shows the login, and enters the password.
		/// </summary>
		private frmMain LoggedInMain()
		{
			DefineTextPassword(new frmLogin(null), PASSWORD);
			Config.LastWorkingFolder = sTempDir;
			frmMain frm = new frmMain("");
			frm.Show();
			EnterLogin(Field<frmLogin>(frm, "xLogin"), PASSWORD);
			return frm;
		}

		[Fact]
		public void FirstStartOpensTheWizardAndLaterStartsAskForThePassword()
		{
			Config.EnableLogging = true;
			frmMain frmFirst = new frmMain("");
			frmFirst.Show();
			Assert.Contains(Application.OpenForms.Cast<Form>(), frm => frm is frmWizard && frm.Visible);
			// Before any password exists only the wizard is shown, and the main form has no menu.
			Assert.Null(frmFirst.Menu);

			DefineTextPassword(new frmLogin(null), PASSWORD);
			frmMain frmLater = new frmMain("");
			frmLater.Show();
			frmLogin xLogin = Field<frmLogin>(frmLater, "xLogin");
			Assert.True(xLogin.Visible);
			Assert.Equal(vkBase.tVKMode.vkmLogin, xLogin.vkMode);

			EnterLogin(xLogin, "secret2");
			Assert.Equal("Wrong password!", lstMessages.Last());
			// A wrong password shows a message and keeps the menu hidden.
			Assert.Null(frmLater.Menu);
			EnterLogin(xLogin, PASSWORD);
			Assert.False(xLogin.Visible);
			Assert.NotNull(frmLater.Menu);
			string sLog = File.ReadAllText(Config.LogFile);
			// Both attempts are logged, the failure first.
			Assert.True(sLog.IndexOf("Login failed") < sLog.IndexOf("Login successful"));
		}

		[Fact]
		public void AFileArgumentIsEncryptedAfterTheLoginAndTheProgramEnds()
		{
			DefineTextPassword(new frmLogin(null), PASSWORD);
			string sFile = MakeFile("doc.txt", 5000);
			frmMain frm = new frmMain(sFile);
			// Registered before Run, so the password is entered when the login form appears.
			OnForm<frmLogin>(frmShown => EnterLogin(frmShown, PASSWORD));

			// Run returns only because the program ends itself after the operation.
			Application.Run(frm);

			Assert.True(File.Exists(sFile + ".VCY"));
			Assert.False(File.Exists(sFile));
		}

		[Fact]
		public void AFolderArgumentIsEncryptedWholeAfterTheLogin()
		{
			// the settings file's path in the device's form, the argument with '/'
			Config.ConfFile = sTempDir.Replace('/', '\\') + "\\visCrypt.conf";
			DefineTextPassword(new frmLogin(null), PASSWORD);
			byte[] abConf = File.ReadAllBytes(Config.ConfFile);
			string sFile = MakeFile("a.txt", 100);
			Directory.CreateDirectory(Path.Combine(sTempDir, "sub"));
			string sSubFile = MakeFile("sub/b.txt", 200);
			frmMain frm = new frmMain(sTempDir);
			OnForm<frmLogin>(frmShown => EnterLogin(frmShown, PASSWORD));

			Application.Run(frm);

			Assert.True(File.Exists(sFile + ".VCY"));
			Assert.True(File.Exists(sSubFile + ".VCY"));
			Assert.False(File.Exists(sSubFile));
			// The settings file is left byte for byte as it was, and its refusal is reported.
			Assert.Equal(abConf, File.ReadAllBytes(Config.ConfFile));
			Assert.False(File.Exists(Config.ConfFile + ".VCY"));
			Assert.Contains("The file visCrypt.conf is empty or may not be encrypted.", lstMessages);
		}

		[Fact]
		public void ACancelledFolderRunLeavesTheFiles()
		{
			string sFile = MakeFile("a.txt", 100);
			frmMain frm = LoggedInMain();
			// The flag is set before the run and checked before the first file, so nothing is
			// encrypted.
			frm.glCancelEncryption = true;

			frm.DirectoryCrypt(sTempDir, Field<frmLogin>(frm, "xLogin").GetCryptPassword(), frm, true, true);

			Assert.True(File.Exists(sFile));
			Assert.False(File.Exists(sFile + ".VCY"));
		}

		[Fact]
		public void TheMenuEncryptsDecryptsFilesAndFolders()
		{
			MakeFile("a.txt", 1000);
			Directory.CreateDirectory(Path.Combine(sTempDir, "sub"));
			string sSubFile = MakeFile("sub/b.txt", 3000);
			frmMain frm = LoggedInMain();
			// The test folder is not the root, so ".." is listed, and the subfolder appears with a
			// leading backslash.
			Assert.Equal(new[] { "..", "\\sub", "a.txt", "visCrypt.conf" }, ListedNames(frm).OrderBy(s => s));

			Select(frm, "a.txt");
			MenuEntry(frm, "miEncrypt").PerformClick();
			Assert.Contains("a.txt.VCY", ListedNames(frm));
			Select(frm, "a.txt.VCY");
			MenuEntry(frm, "miDecrypt").PerformClick();
			Assert.Equal(1000, new FileInfo(Path.Combine(sTempDir, "a.txt")).Length);

			MenuEntry(frm, "miEncryptDir").PerformClick();
			Assert.True(File.Exists(sSubFile + ".VCY"));
			Assert.True(File.Exists(Config.ConfFile));
			// The folder run went into sub and left the settings file untouched.
			Assert.Equal(new[] { "..", "\\sub", "a.txt.VCY", "visCrypt.conf" }, ListedNames(frm).OrderBy(s => s));
			MenuEntry(frm, "miDecryptDir").PerformClick();
			Assert.Equal(3000, new FileInfo(sSubFile).Length);
		}

		[Fact]
		public void TheListFollowsTheSettings()
		{
			MakeFile("a.txt.VCY", 100);
			frmMain frm = LoggedInMain();
			OnForm<frmSettings>(frmShown =>
			{
				Field<NumericUpDown>(frmShown, "numFontsize").Value = 11;
				Field<CheckBox>(frmShown, "chkEnableLogging").Checked = true;
				Field<ComboBox>(frmShown, "cboShutdown").SelectedIndex = 1;
				// The settings form is closed through its first menu entry.
				frmShown.Menu.MenuItems[0].PerformClick();
			});
			MenuEntry(frm, "miSettings").PerformClick();
			// The main form takes input again once the modal form has closed.
			Assert.True(frm.Enabled);
			Assert.Equal(11, Field<ListView>(frm, "lvwFiles").Font.Size);
			Assert.True(Config.EnableLogging);
			Timer tShutdown = Field<Timer>(frm, "tShutdown");
			Assert.True(tShutdown.Enabled);
			// Shutdown choice 1 gives a one-minute timer.
			Assert.Equal(60000, tShutdown.Interval);

			Config.ShowDecryptedFiles = false;
			Config.ShowFolderStructure = false;
			// FillList is called directly, because changing Config alone doesn't rebuild the list.
			Invoke(frm, "FillList");
			Assert.Equal(new[] { "a.txt.VCY" }, ListedNames(frm));
			Config.ShowEncryptedFiles = false;
			Invoke(frm, "FillList");
			Assert.Empty(ListedNames(frm));
		}

		[Fact]
		public void LogAndFileInfoShowTheirData()
		{
			Config.EnableLogging = true;
			MakeFile("a.txt", 2048);
			frmMain frm = LoggedInMain();
			string sLog = "", sSize = "";
			OnForm<frmLog>(frmShown =>
			{
				sLog = Field<TextBox>(frmShown, "txtLog").Text;
				frmShown.Menu.MenuItems[0].PerformClick();
			});
			MenuEntry(frm, "miLog").PerformClick();
			Assert.True(frm.Enabled);
			Select(frm, "a.txt");
			OnForm<frmFileinfo>(frmShown =>
			{
				sSize = Field<Label>(frmShown, "lblSizeValue").Text;
				frmShown.Menu.MenuItems[0].PerformClick();
			});
			MenuEntry(frm, "miFileinfo").PerformClick();
			Assert.True(frm.Enabled);
			bool yOpen = false;
			OnForm<InfoForm>(frmShown =>
			{
				// a tap on the help text, to scroll it
				Field<TextBox>(frmShown, "txtHelp").Focus();
				yOpen = frmShown.Visible;
				frmShown.Menu.MenuItems[0].PerformClick();
			});
			MenuEntry(frm, "miInfo").PerformClick();
			// The info form was open while its callback ran.
			Assert.True(yOpen);
			// Encrypting afterwards shows that the main form works again after the info form.
			MenuEntry(frm, "miEncrypt").PerformClick();

			Assert.Contains("Login successful", sLog);
			// The file info shows the exact byte count, not the rounded text of
			// MakeFileSizeString.
			Assert.EndsWith(" (2048 Byte)", sSize);
			Assert.Contains("a.txt.VCY", ListedNames(frm));
		}

		[Fact]
		public void ChangingThePasswordKeepsTheFileKey()
		{
			string sFile = MakeFile("old.txt", 500);
			frmMain frm = LoggedInMain();
			Select(frm, "old.txt");
			MenuEntry(frm, "miEncrypt").PerformClick();

			MenuEntry(frm, "miChangePassword").PerformClick();
			frmWizard frmWiz = Field<frmWizard>(frm, "xWizard");
			Field<RadioButton>(frmWiz, "optText").Checked = true;
			// The text option is chosen and the wizard's second menu entry pressed before the new
			// password is defined on the main form's login.
			frmWiz.Menu.MenuItems[1].PerformClick();
			DefineTextPassword(Field<frmLogin>(frm, "xLogin"), "newpass1");

			frmLogin frmLater = new frmLogin(null);
			frmLater.vkMode = vkBase.tVKMode.vkmLogin;
			frmLater.RefreshVkData();
			EnterLogin(frmLater, "newpass1");
			// A fresh login with only the new password opens the file that was encrypted before
			// the change.
			new FileCryptor(frmLater.GetCryptPassword(), frmLater, Config.ConfFile, frmLater.GetCryptIdentifier()).decrypt(sTempDir, "old.txt.VCY");
			Assert.Equal(500, new FileInfo(sFile).Length);
		}
	}
}

/*
 * Starts the program, keeps everything behind the login form, or behind the wizard when no
 * settings file exists yet, and after a correct password lists one folder and runs file and folder
 * encryption on it. A path given on the command line goes to the login form, and its extension
 * sets the direction. The login form holds the crypt password and identifier that every
 * FileCryptor here is built with. Each operation swaps the main menu for a cancel menu while it
 * runs, then disposes its cryptor, refills the list and restarts the idle timer that ends the
 * program.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using dorlato;

namespace visCrypt
{
	/// <summary>
	/// Main form and start of the program: asks for the password (or lets the wizard define it),
	/// then shows the files of a folder and offers the file operations and the other forms.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		// added to the device ID by the trial check
		private const string PROGRAM_HEX_ID = "3A7C91E5-2B40";
		private const string CRYPT_EXTENSION = ".VCY";
		private const string FOLDER_UP = "..";

		/// <summary>
		/// IsCancelled reads this between files. CryptSelectedFile and CryptCurrentFolder clear it
		/// before they start, but DirectoryCrypt only reads it, so a flag already set makes a
		/// direct call skip everything.
		/// </summary>
		public bool glCancelEncryption = false;

		private frmLogin xLogin;
		private frmWizard xWizard;
		/// <summary>
		/// The cryptor of the running operation, or null; miCancelAction_Click forwards to it.
		/// During a folder run it is replaced for each folder.
		/// </summary>
		private FileCryptor xCrypt;
		/// <summary>
		/// Becomes true only after a correct password; from then on, hiding the wizard no longer
		/// ends the program.
		/// </summary>
		private bool gyLoggedIn = false;
		/// <summary>
		/// The root of the file system; FillList and MakePath treat this exact value specially.
		/// </summary>
		private string gsCurrentDir = @"\";

		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miEncrypt;
		private System.Windows.Forms.MenuItem miDecrypt;
		private System.Windows.Forms.MenuItem miEncryptDir;
		private System.Windows.Forms.MenuItem miDecryptDir;
		private System.Windows.Forms.MenuItem miFileinfo;
		private System.Windows.Forms.MenuItem miMenu;
		private System.Windows.Forms.MenuItem miLog;
		private System.Windows.Forms.MenuItem miSettings;
		private System.Windows.Forms.MenuItem miChangePassword;
		private System.Windows.Forms.MenuItem miInfo;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MainMenu mnuCancelAction;
		private System.Windows.Forms.MenuItem miCancelAction;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Panel pnlTitle;
		private System.Windows.Forms.ListView lvwFiles;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colSize;
		private System.Windows.Forms.Timer tShutdown;

		public frmMain(string sPath)
		{
			InitializeComponent();
			dorlatoUtil.ResizeFormToHiRes(this);
			dorlatoLocalization.LocalizeObject(this);

			xLogin = new frmLogin(this);
			xLogin.VisibleChanged += new EventHandler(this.xLogin_VisibleChanged);
			// An empty argument means a normal start with nothing to process.
			if (sPath != "")
			{
				// A path that is not an existing folder is passed on as a file.
				if (Directory.Exists(sPath))
					xLogin.CryptDir = sPath;
				else
					xLogin.CryptFile = sPath;
				// The comparison ignores case: "doc.txt" gives Encrypt true and "doc.txt.vcy"
				// gives false. A folder whose name ends in .VCY is decrypted as well.
				xLogin.Encrypt = !sPath.ToUpper().EndsWith(CRYPT_EXTENSION);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miEncrypt = new System.Windows.Forms.MenuItem();
			this.miDecrypt = new System.Windows.Forms.MenuItem();
			this.miEncryptDir = new System.Windows.Forms.MenuItem();
			this.miDecryptDir = new System.Windows.Forms.MenuItem();
			this.miFileinfo = new System.Windows.Forms.MenuItem();
			this.miMenu = new System.Windows.Forms.MenuItem();
			this.miLog = new System.Windows.Forms.MenuItem();
			this.miSettings = new System.Windows.Forms.MenuItem();
			this.miChangePassword = new System.Windows.Forms.MenuItem();
			this.miInfo = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.mnuCancelAction = new System.Windows.Forms.MainMenu();
			this.miCancelAction = new System.Windows.Forms.MenuItem();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.lblTitle = new System.Windows.Forms.Label();
			this.pnlTitle = new System.Windows.Forms.Panel();
			this.lvwFiles = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.tShutdown = new System.Windows.Forms.Timer();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.miFile);
			this.mnuMain.MenuItems.Add(this.miMenu);
			// 
			// miFile
			// 
			this.miFile.MenuItems.Add(this.miEncrypt);
			this.miFile.MenuItems.Add(this.miDecrypt);
			this.miFile.MenuItems.Add(this.miEncryptDir);
			this.miFile.MenuItems.Add(this.miDecryptDir);
			this.miFile.MenuItems.Add(this.miFileinfo);
			this.miFile.Text = "Datei";
			// 
			// miEncrypt
			// 
			this.miEncrypt.Text = "Verschlüsseln";
			this.miEncrypt.Click += new System.EventHandler(this.miEncrypt_Click);
			// 
			// miDecrypt
			// 
			this.miDecrypt.Text = "Entschlüsseln";
			this.miDecrypt.Click += new System.EventHandler(this.miDecrypt_Click);
			// 
			// miEncryptDir
			// 
			this.miEncryptDir.Text = "Ordner verschlüsseln";
			this.miEncryptDir.Click += new System.EventHandler(this.miEncryptDir_Click);
			// 
			// miDecryptDir
			// 
			this.miDecryptDir.Text = "Ordner entschlüsseln";
			this.miDecryptDir.Click += new System.EventHandler(this.miDecryptDir_Click);
			// 
			// miFileinfo
			// 
			this.miFileinfo.Text = "Dateiinfo";
			this.miFileinfo.Click += new System.EventHandler(this.miFileinfo_Click);
			// 
			// miMenu
			// 
			this.miMenu.MenuItems.Add(this.miLog);
			this.miMenu.MenuItems.Add(this.miSettings);
			this.miMenu.MenuItems.Add(this.miChangePassword);
			this.miMenu.MenuItems.Add(this.miInfo);
			this.miMenu.MenuItems.Add(this.miExit);
			this.miMenu.Text = "Menü";
			// 
			// miLog
			// 
			this.miLog.Text = "Protokoll";
			this.miLog.Click += new System.EventHandler(this.miLog_Click);
			// 
			// miSettings
			// 
			this.miSettings.Text = "Einstellungen";
			this.miSettings.Click += new System.EventHandler(this.miSettings_Click);
			// 
			// miChangePassword
			// 
			this.miChangePassword.Text = "Passwort ändern";
			this.miChangePassword.Click += new System.EventHandler(this.miChangePassword_Click);
			// 
			// miInfo
			// 
			this.miInfo.Text = "Info";
			this.miInfo.Click += new System.EventHandler(this.miInfo_Click);
			// 
			// miExit
			// 
			this.miExit.Text = "Beenden";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// mnuCancelAction
			// 
			this.mnuCancelAction.MenuItems.Add(this.miCancelAction);
			// 
			// miCancelAction
			// 
			this.miCancelAction.Text = "Abbrechen";
			this.miCancelAction.Click += new System.EventHandler(this.miCancelAction_Click);
			// 
			// pnlTop
			// 
			this.pnlTop.BackColor = System.Drawing.Color.White;
			this.pnlTop.Controls.Add(this.lblTitle);
			this.pnlTop.Size = new System.Drawing.Size(240, 24);
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblTitle.ForeColor = System.Drawing.Color.Navy;
			this.lblTitle.Location = new System.Drawing.Point(8, 6);
			this.lblTitle.Size = new System.Drawing.Size(224, 16);
			// 
			// pnlTitle
			// 
			this.pnlTitle.BackColor = System.Drawing.Color.Black;
			this.pnlTitle.Location = new System.Drawing.Point(0, 24);
			this.pnlTitle.Size = new System.Drawing.Size(240, 1);
			// 
			// lvwFiles
			// 
			this.lvwFiles.Columns.Add(this.colName);
			this.lvwFiles.Columns.Add(this.colSize);
			this.lvwFiles.FullRowSelect = true;
			this.lvwFiles.Location = new System.Drawing.Point(0, 25);
			this.lvwFiles.Size = new System.Drawing.Size(240, 244);
			this.lvwFiles.View = System.Windows.Forms.View.Details;
			this.lvwFiles.ItemActivate += new System.EventHandler(this.lvwFiles_ItemActivate);
			// 
			// colName
			// 
			this.colName.Text = "Name";
			this.colName.Width = 150;
			// 
			// colSize
			// 
			this.colSize.Text = "Größe";
			this.colSize.Width = 70;
			// 
			// tShutdown
			// 
			this.tShutdown.Tick += new System.EventHandler(this.tShutdown_Tick);
			// 
			// frmMain
			// 
			this.Controls.Add(this.lvwFiles);
			this.Controls.Add(this.pnlTitle);
			this.Controls.Add(this.pnlTop);
			this.Text = "visCrypt";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Resize += new System.EventHandler(this.frmMain_Resize);
		}
		#endregion

		[STAThread]
		static void Main(string[] args)
		{
			// Texts are loaded before the form exists, because its constructor localizes it.
			dorlatoLocalization.LoadTextResources(new Config(), Config.Language);
			frmMain frm = new frmMain(args.Length > 0 ? args[0] : "");
			// The form is built before the check because DoRegistration is an instance method that
			// localizes its text with this form. On an expired trial the program ends without ever
			// reaching Application.Run.
			if (!dorlatoUtil.ValidTrialVersion(PROGRAM_HEX_ID))
			{
				frm.DoRegistration(true);
				return;
			}
			Application.Run(frm);
		}

		#region Public methods
		public static void AddLogging(string sText)
		{
			if (!Config.EnableLogging) return;
			try
			{
				// Each call opens the log in append mode and closes it again, so the line is on
				// disk once the call returns. The line format is short date, long time, then the
				// text.
				using (StreamWriter objWriter = new StreamWriter(Config.LogFile, true))
				{
					objWriter.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " " + sText);
				}
			}
			catch (Exception)
			{
				// a log that can't be written must not stop a file operation
			}
		}

		public static bool IsFileLocked(string sFile)
		{
			// A file counts as locked when it can't be opened for read and write with no sharing.
			// FileNotFoundException derives from IOException, so it must be caught first; a
			// missing file is reported as not locked, and exceptions outside IOException reach the
			// caller.
			try
			{
				FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
				fs.Close();
				return false;
			}
			catch (FileNotFoundException)
			{
				return false;
			}
			catch (IOException)
			{
				return true;
			}
		}

		public static string MakeFileSizeString(long lSize)
		{
			// Uses binary units with one decimal in the current culture: 1023 gives "1023 Byte",
			// 2560 gives 2.5 KB and 3 * 1048576 gives 3.0 MB.
			if (lSize < 1024)
				return lSize.ToString() + " Byte";
			if (lSize < 1024 * 1024)
				return (lSize / 1024.0).ToString("0.0") + " KB";
			return (lSize / (1024.0 * 1024.0)).ToString("0.0") + " MB";
		}

		/// <summary>
		/// The folder text as it fits into nWidth pixels: its beginning is cut off and replaced by
		/// "...", so the end stays readable.
		/// </summary>
		public static string GetDirHeader(Form frm, string sDir, int nWidth, Font fnt)
		{
			Graphics gfx = frm.CreateGraphics();
			string sHeader = sDir;
			int nCut = 0;
			// Each pass drops one more leading character and measures the whole text again. Once
			// nCut reaches the length, the text is only "..." and is returned even if it doesn't
			// fit. A text that fits at once, such as "\a" in 100 pixels, comes back unchanged.
			while (nCut < sDir.Length && gfx.MeasureString(sHeader, fnt).Width > nWidth)
			{
				nCut++;
				sHeader = "..." + sDir.Substring(nCut);
			}
			gfx.Dispose();
			return sHeader;
		}

		public void DirectoryCrypt(string sDir, string sPassword, Form frmParent, bool yEncrypt, bool yRecursive)
		{
			DirectoryInfo diDir = new DirectoryInfo(sDir);
			// There is one cryptor per folder, docked at the bottom of the calling form. The
			// identifier always comes from this form's login, even when frmParent is the login
			// form.
			xCrypt = new FileCryptor(sPassword, frmParent, Config.ConfFile, xLogin.GetCryptIdentifier());
			xCrypt.DockBottom();

			foreach (FileInfo fiFile in diDir.GetFiles())
			{
				if (IsCancelled(frmParent)) break;
				// Only files not yet in the wanted state are handed to the cryptor.
				bool yIsCrypted = fiFile.Extension.ToUpper() == CRYPT_EXTENSION;
				if (yEncrypt && !yIsCrypted)
				{
					// encrypt and decrypt return the new path, or "" when they refuse or fail, so
					// only successes are logged.
					if (xCrypt.encrypt(sDir, fiFile.Name) != "") AddLogging(dorlatoLocalization.Get("LogEncrypted") + " " + fiFile.FullName);
				}
				else if (!yEncrypt && yIsCrypted)
				{
					if (xCrypt.decrypt(sDir, fiFile.Name) != "") AddLogging(dorlatoLocalization.Get("LogDecrypted") + " " + fiFile.FullName);
				}
			}
			// The cryptor is disposed before the subfolders are entered, so only one progress
			// control is on the form at a time.
			xCrypt.Dispose();

			if (yRecursive)
			{
				foreach (DirectoryInfo diSub in diDir.GetDirectories())
				{
					if (IsCancelled(frmParent)) break;
					// Subfolders are processed depth first, and the cancel flag is checked before
					// each subfolder as well as before each file.
					DirectoryCrypt(sDir + "\\" + diSub.Name, sPassword, frmParent, yEncrypt, true);
				}
			}
		}

		public void DoRegistration(bool yTrialOver)
		{
			// The localized "Registration" text is a format string with the device ID as {0}.
			string sMsg = String.Format(dorlatoLocalization.Get(this, "Registration"), dorlatoSystemInfo.GetDeviceID());
			if (yTrialOver)
				sMsg = dorlatoLocalization.Get(this, "TrialOver") + "\r\n" + sMsg;
			dorlatoUtil.MsgBox(sMsg);
			// Application.Exit here runs before Application.Run in Main, which then returns.
			if (yTrialOver)
				Application.Exit();
		}
		#endregion

		#region Private methods
		private static bool IsCancelled(Form frmParent)
		{
			// frmParent must be a frmMain or a frmLogin; any other form fails at the cast.
			if (frmParent is frmMain)
				return ((frmMain)frmParent).glCancelEncryption;
			return ((frmLogin)frmParent).glCancelEncryption;
		}

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// Nothing of the main screen is offered before the password was entered or defined.
			this.Menu = null;
			if (xLogin.SettingsFileFound())
			{
				// These are the same steps as any later login: switch to login mode, re-read the
				// settings, then show the form.
				xLogin.vkMode = vkBase.tVKMode.vkmLogin;
				xLogin.RefreshVkData();
				xLogin.Show();
			}
			else
			{
				ShowWizard();
			}
		}

		private void ShowWizard()
		{
			xWizard = new frmWizard(xLogin);
			xWizard.VisibleChanged += new EventHandler(this.xWizard_VisibleChanged);
			xWizard.Show();
		}

		/// <summary>
		/// Runs on every visibility change of the wizard. A wizard that hands over to the login
		/// must show it before hiding itself, or the condition below ends the program.
		/// </summary>
		private void xWizard_VisibleChanged(object sender, System.EventArgs e)
		{
			// The wizard was cancelled on the first start: without a password there is nothing to do.
			if (!xWizard.Visible && !xLogin.Visible && !gyLoggedIn)
				Application.Exit();
		}

		private void xLogin_VisibleChanged(object sender, System.EventArgs e)
		{
			// Only the hiding of the login form matters; hiding it while there are still no
			// settings changes nothing.
			if (xLogin.Visible || !xLogin.SettingsFileFound())
				return;
			// A wrong password leaves the main form without a menu or a list.
			if (xLogin.myVkPanel.PasswordOK(xLogin.GetLoginPassword()))
			{
				gyLoggedIn = true;
				this.Menu = mnuMain;
				gsCurrentDir = Config.LastWorkingFolder;
				// A remembered folder that no longer exists falls back to the root.
				if (!Directory.Exists(gsCurrentDir))
					gsCurrentDir = @"\";
				FillList();
				RestartShutdownTimer();
			}
		}

		private void FillList()
		{
			// The list is rebuilt from scratch and reads the list settings anew on every call,
			// which is how settings changes take effect.
			lvwFiles.Font = new Font("Tahoma", Config.ListFontSize, FontStyle.Regular);
			lblTitle.Text = GetDirHeader(this, gsCurrentDir, lblTitle.Width, lblTitle.Font);
			lvwFiles.BeginUpdate();
			lvwFiles.Items.Clear();
			DirectoryInfo diDir = new DirectoryInfo(gsCurrentDir);
			if (Config.ShowFolderStructure)
			{
				if (gsCurrentDir != @"\")
				{
					// The ".." entry points to the parent: "\Docs\Old" gives "\Docs", while
					// "\Docs" has its only backslash at 0 and gives the root.
					int nPos = gsCurrentDir.LastIndexOf('\\');
					lvwFiles.Items.Add(new MyListViewItem(new string[] { FOLDER_UP, "" }, 0, nPos > 0 ? gsCurrentDir.Substring(0, nPos) : @"\"));
				}
				// Folders are shown with a leading backslash and no size; ItemActivate and
				// SelectedFile tell them apart from files by their path.
				foreach (DirectoryInfo diSub in diDir.GetDirectories())
					lvwFiles.Items.Add(new MyListViewItem(new string[] { "\\" + diSub.Name, "" }, 0, MakePath(diSub.Name)));
			}
			foreach (FileInfo fiFile in diDir.GetFiles())
			{
				bool yIsCrypted = fiFile.Extension.ToUpper() == CRYPT_EXTENSION;
				// Each kind of file is listed only when its own setting is on.
				if ((yIsCrypted && Config.ShowEncryptedFiles) || (!yIsCrypted && Config.ShowDecryptedFiles))
					lvwFiles.Items.Add(new MyListViewItem(new string[] { fiFile.Name, MakeFileSizeString(fiFile.Length) }, fiFile.Length, MakePath(fiFile.Name)));
			}
			lvwFiles.EndUpdate();
		}

		private string MakePath(string sName)
		{
			// Avoids a doubled backslash at the root: "\" with "a.txt" gives "\a.txt", and "\Docs"
			// gives "\Docs\a.txt".
			if (gsCurrentDir == @"\")
				return gsCurrentDir + sName;
			return gsCurrentDir + "\\" + sName;
		}

		/// <summary>
		/// The selected list entry when it is a file, else null.
		/// </summary>
		private MyListViewItem SelectedFile()
		{
			if (lvwFiles.SelectedIndices.Count == 0)
				return null;
			MyListViewItem xItem = (MyListViewItem)lvwFiles.Items[lvwFiles.SelectedIndices[0]];
			// Folder and ".." entries fail File.Exists, so only files are returned.
			if (File.Exists(xItem.sPath))
				return xItem;
			return null;
		}

		private void ChangeFolder(string sDir)
		{
			gsCurrentDir = sDir;
			// Stored so that the next login starts in this folder.
			Config.LastWorkingFolder = sDir;
			FillList();
		}

		/// <summary>
		/// Shows a form that ends itself with Hide(). It is closed as it hides: only a modal form
		/// that is closed gives the other forms their input back.
		/// </summary>
		private static void ShowModal(Form frm)
		{
			frm.VisibleChanged += delegate { if (!frm.Visible) frm.Close(); };
			// ShowDialog blocks until the form is closed, so a caller's next step runs only after
			// the form is gone.
			frm.ShowDialog();
		}

		private void RestartShutdownTimer()
		{
			// Turning the timer off first restarts the count, so the program ends after the set
			// minutes without an operation; 1 minute gives 60000 ms. Zero or less leaves it off,
			// and browsing folders doesn't restart it.
			tShutdown.Enabled = false;
			if (Config.ShutdownAfterTimeMinutes > 0)
			{
				tShutdown.Interval = Config.ShutdownAfterTimeMinutes * 60000;
				tShutdown.Enabled = true;
			}
		}

		private void CryptSelectedFile(bool yEncrypt)
		{
			MyListViewItem xItem = SelectedFile();
			if (xItem == null) return;
			// The cryptor gets the folder and the name separately; the folder is the one shown,
			// the same one the list was built from.
			string sFile = dorlatoUtil.ExtractFilename(xItem.sPath);

			glCancelEncryption = false;
			// While the operation runs only the cancel menu is offered, so no second operation can
			// start.
			this.Menu = mnuCancelAction;
			xCrypt = new FileCryptor(xLogin.GetCryptPassword(), this, Config.ConfFile, xLogin.GetCryptIdentifier());
			xCrypt.DockBottom();
			if (yEncrypt)
			{
				if (xCrypt.encrypt(gsCurrentDir, sFile) != "") AddLogging(dorlatoLocalization.Get("LogEncrypted") + " " + xItem.sPath);
			}
			else
			{
				string sOutFile = xCrypt.decrypt(gsCurrentDir, sFile);
				if (sOutFile != "")
				{
					AddLogging(dorlatoLocalization.Get("LogDecrypted") + " " + xItem.sPath);
					// The decrypted file is opened only when the setting asks for it.
					if (Config.ExecuteOnDecrypt) dorlatoUtil.ExecuteDoc(sOutFile);
				}
			}
			xCrypt.Dispose();
			// Cleared so that a later cancel click finds no cryptor.
			xCrypt = null;
			this.Menu = mnuMain;
			FillList();
			RestartShutdownTimer();
		}

		private void CryptCurrentFolder(bool yEncrypt)
		{
			glCancelEncryption = false;
			this.Menu = mnuCancelAction;
			DirectoryCrypt(gsCurrentDir, xLogin.GetCryptPassword(), this, yEncrypt, true);
			// DirectoryCrypt disposes its cryptors itself, but the field still holds the last one,
			// so it is only cleared here.
			xCrypt = null;
			this.Menu = mnuMain;
			FillList();
			RestartShutdownTimer();
		}
		#endregion

		#region Handlers
		private void lvwFiles_ItemActivate(object sender, System.EventArgs e)
		{
			// Only folder entries react; activating a file does nothing.
			MyListViewItem xItem = (MyListViewItem)lvwFiles.Items[lvwFiles.SelectedIndices[0]];
			if (Directory.Exists(xItem.sPath))
				ChangeFolder(xItem.sPath);
		}

		private void miEncrypt_Click(object sender, System.EventArgs e)
		{
			CryptSelectedFile(true);
		}

		private void miDecrypt_Click(object sender, System.EventArgs e)
		{
			CryptSelectedFile(false);
		}

		private void miEncryptDir_Click(object sender, System.EventArgs e)
		{
			CryptCurrentFolder(true);
		}

		private void miDecryptDir_Click(object sender, System.EventArgs e)
		{
			CryptCurrentFolder(false);
		}

		private void miFileinfo_Click(object sender, System.EventArgs e)
		{
			MyListViewItem xItem = SelectedFile();
			if (xItem != null)
				ShowModal(new frmFileinfo(xItem.sPath));
		}

		private void miLog_Click(object sender, System.EventArgs e)
		{
			ShowModal(new frmLog());
		}

		private void miSettings_Click(object sender, System.EventArgs e)
		{
			ShowModal(new frmSettings());
			// Runs after the modal settings form has closed, so the list and the idle timer take
			// the new values.
			FillList();
			RestartShutdownTimer();
		}

		private void miChangePassword_Click(object sender, System.EventArgs e)
		{
			// With gyLoggedIn already true, closing this wizard without a new password doesn't end
			// the program.
			ShowWizard();
		}

		private void miInfo_Click(object sender, System.EventArgs e)
		{
			// This form is shown with ShowDialog directly, without the close-on-hide wiring of
			// ShowModal.
			new InfoForm(this).ShowDialog();
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void miCancelAction_Click(object sender, System.EventArgs e)
		{
			// Does nothing when no operation is running.
			if (xCrypt != null) xCrypt.btnCancel_Click(this, e);
		}

		private void tShutdown_Tick(object sender, System.EventArgs e)
		{
			// Ends the program once the idle time has passed without an operation.
			Application.Exit();
		}

		private void frmMain_Resize(object sender, System.EventArgs e)
		{
			pnlTop.Width = this.Width;
			pnlTitle.Width = this.Width;
			// The list fills the client area below its fixed top edge.
			lvwFiles.Bounds = new Rectangle(0, lvwFiles.Top, this.ClientRectangle.Width, this.ClientRectangle.Height - lvwFiles.Top);
		}
		#endregion
	}
}

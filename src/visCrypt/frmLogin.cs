/*
 * A login form that hosts a vkPanel for password entry and then, after a successful login,
 * encrypts or decrypts the file in CryptFile or the directory in CryptDir; if neither is set, the
 * form only hides. The caller sets CryptFile, CryptDir, Encrypt and vkMode before the form is
 * shown. The OK item and the pin-pad enter key both lead to miOK_Click. That method either saves a
 * new password definition or checks the login and calls vkLogin. While a file is being processed,
 * the menu is swapped for a single cancel item that forwards to the running FileCryptor.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using dorlato;

namespace visCrypt
{
	public class frmLogin : System.Windows.Forms.Form
	{
		public dorlato.vkPanel myVkPanel;
		private MenuItem miOK;
		private MenuItem miClear;
		private MenuItem miCancel;
		private MenuItem miFunctions;
		private frmMain MainForm;
		private System.Windows.Forms.MenuItem miCancelAction;
		private MainMenu mnuMenu;
		private MainMenu mnuCancelAction;
		/// <summary>
		/// An empty string means not set. vkLogin checks CryptFile first and only looks at CryptDir
		/// when no file is given.
		/// </summary>
		public string CryptFile = "";
		public string CryptDir = "";
		private FileCryptor xCrypt;
		/// <summary>
		/// Sets the direction for both file and directory runs; false means decrypt.
		/// </summary>
		public bool Encrypt = false;
		public bool glCancelEncryption = false;

		public frmLogin(frmMain MainForm)
		{
			this.InitializeComponent();
			this.MainForm = MainForm;

			InitMyVkPanel();
			dorlatoLocalization.LocalizeObject(this);
			dorlatoUtil.ResizeFormToHiRes(this);
		}

		//
		// <summary>
		// Clean up any resources being used.
		// </summary>
		//
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		//
		// <summary>
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		// </summary>
		//
		private void InitializeComponent()
		{
			this.mnuMenu = new System.Windows.Forms.MainMenu();
			this.miOK = new System.Windows.Forms.MenuItem();
			this.miFunctions = new System.Windows.Forms.MenuItem();
			this.miClear = new System.Windows.Forms.MenuItem();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.mnuCancelAction = new System.Windows.Forms.MainMenu();
			this.miCancelAction = new System.Windows.Forms.MenuItem();
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.miOK);
			this.mnuMenu.MenuItems.Add(this.miFunctions);
			// 
			// miOK
			// 
			this.miOK.Text = "OK";
			this.miOK.Click += new System.EventHandler(this.miOK_Click);
			// 
			// miFunctions
			// 
			this.miFunctions.MenuItems.Add(this.miClear);
			this.miFunctions.MenuItems.Add(this.miCancel);
			this.miFunctions.Text = "Menü";
			// 
			// miClear
			// 
			this.miClear.Text = "Eingabe löschen";
			this.miClear.Click += new System.EventHandler(this.miClear_Click);
			// 
			// miCancel
			// 
			this.miCancel.Text = "Abbrechen";
			this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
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
			// frmLogin
			// 
			this.ClientSize = new System.Drawing.Size(234, 242);
			this.ControlBox = false;
			this.Menu = this.mnuMenu;
			this.MinimizeBox = false;
			this.Text = "visCrypt";
			this.Resize += new System.EventHandler(this.frmLogin_Resize);

		}
		#endregion

		private void InitMyVkPanel()
		{
			this.myVkPanel = new vkPanel(dorlatoUtil.HiResFactor > 1, Config.ConfFile, Config.SoundFilename);
			this.myVkPanel.OnPwdChanged += new vkPanel.PwdStringEventHandler(this.vkPwdChanged);
			this.myVkPanel.OnFastLogin += new vkPanel.FastLoginEventHandler(this.vkLogin);
			this.myVkPanel.OnPinPadEnter += new vkPanel.PinPadEnterEventHandler(this.vkPinPadEnter);
			// The panel covers the whole form, and frmLogin_Resize keeps it that way.
			this.myVkPanel.Bounds = new Rectangle(0, 0, this.Width, this.Height);
			this.myVkPanel.Visible = false;
			this.myVkPanel.Parent = this;
			this.myVkPanel.PWDMode = vkBase.tPWDMode.pmViskey;
			this.myVkPanel.vkMode = vkBase.tVKMode.vkmDefine;
		}

		private void vkPwdChanged(object sender, string strPwd)
		{
		}

		private void vkPinPadEnter(object sender)
		{
			// Passes null EventArgs; miOK_Click does not read them.
			this.miOK_Click(this, null);
		}

		private void vkLogin(object sender)
		{
			// Counts the one-second polls that wait for the lock; the loop breaks when i reaches
			// 11, so it waits about 11 seconds at most.
			int i = 0;
			long _fileLength = 0;
			
			if (CryptFile != "")
			{
				FileInfo fiInfo = new FileInfo(CryptFile);
				_fileLength = fiInfo.Length;
				
				// From here on, only the cancel item is on the menu; miCancelAction_Click routes
				// it to xCrypt.
				this.Menu = mnuCancelAction;

				xCrypt = new FileCryptor(this.GetCryptPassword(), this, Config.ConfFile, GetCryptIdentifier());
				xCrypt.DockBottom();

				string _outFilename = "";				

				if (Encrypt)
				{
					// An empty return is treated as failure, and nothing is logged.
					_outFilename = this.xCrypt.encrypt(fiInfo.DirectoryName, fiInfo.Name);
					if (_outFilename != "") frmMain.AddLogging(dorlatoLocalization.Get("LogEncrypted") + " " + fiInfo.FullName);
				}
				else
				{
					_outFilename = this.xCrypt.decrypt(fiInfo.DirectoryName, fiInfo.Name);
					if (_outFilename != "") frmMain.AddLogging(dorlatoLocalization.Get("LogDecrypted") + " " + fiInfo.FullName);
				}

				System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

				//Falls Parameter gesetzt ist: Nach Entschlüsselung Visualisierer starten
				if (_outFilename != "" && Config.ExecuteOnDecrypt && ! Encrypt)
				{
					int _success = dorlatoUtil.ExecuteDoc(_outFilename);
					
					// Verschlüsselung, sobald sich die Datei im "Locked-Mode" befindet.
					if (Config.InstantReencrypt && _success == 1)
					{
						// If the file never becomes locked, the unlock wait below finds it
						// unlocked and re-encryption follows at once.
						while (!frmMain.IsFileLocked(_outFilename))
						{
							frmMain.AddLogging("WaitForLock");
							Thread.Sleep(1000);
							i++;
							if (i > 10) break;
						}

						// Verschlüsselung sobald die Datei im "Unlocked-Mode" ist (== vom Visualisierer freigegeben)
						if (!Encrypt)
						{
							// This wait has no time limit; it polls every second for as long as
							// the file stays locked.
							while (frmMain.IsFileLocked(_outFilename))
							{
								frmMain.AddLogging("WaitForUNLock");
								Thread.Sleep(1000);
							}

							// Verschlüsselung nach Zeitverzögerung (abhängig von Dateigröße)
							Thread.Sleep(1000 + (int) (_fileLength/Config.ReencryptTimer));

							Application.DoEvents();
							this.BringToFront();
							this.Invalidate();

							// A new FileCryptor is built with the same password and identifier. It
							// encrypts the decrypted output file, found by name in the original
							// directory.
							xCrypt = new FileCryptor(this.GetCryptPassword(), this, Config.ConfFile, GetCryptIdentifier());
							_outFilename = this.xCrypt.encrypt(fiInfo.DirectoryName, dorlatoUtil.ExtractFilename(_outFilename));
							if (_outFilename != "") frmMain.AddLogging(dorlatoLocalization.Get("LogEncrypted") + " " + fiInfo.FullName);
						}
					}
				}
				// The application exits after any single-file run, whether or not it succeeded.
				Application.Exit();
			}
			else
			{
				
				if (CryptDir != "")
				{
					// The directory work is done by the main form, and the application exits
					// afterwards.
					MainForm.DirectoryCrypt(CryptDir, GetCryptPassword(), this,	Encrypt, true);
					Application.Exit();				
				}
				else this.Hide();   //Wenn visCrypt NUR als Viewer aufgerufen wird
			}

		}

		private void miOK_Click(object sender, System.EventArgs e)
		{
			// Process runs first, and both mode checks below read the state it leaves. This means
			// a Process call that switches the mode could affect which branch runs.
			this.myVkPanel.Process();

			// In verify mode, the definition is saved to VkDataFilenamePath only when the panel
			// reports it as confirmed.
			if (this.myVkPanel.vkMode == vkBase.tVKMode.vkmVerify && myVkPanel.bDefinitionOK)
			{
				dorlatoUtil.SIPEnabled = false;
				this.myVkPanel.SaveVkDataToFile(this.myVkPanel.VkDataFilenamePath);
				frmMain.AddLogging(dorlatoLocalization.Get("ChangedPassword"));
				this.Hide();
			}

			if (this.myVkPanel.vkMode == vkBase.tVKMode.vkmLogin)
			{
				string _loginpwd = GetLoginPassword();
				if (this.myVkPanel.PasswordOK(_loginpwd))
				{
					dorlatoUtil.SIPEnabled = false;
					frmMain.AddLogging(dorlatoLocalization.Get("LogSuccessfulLogin"));
					vkLogin(this);
				}
				else
				{
					// The two 500 ms pauses add one second to every failed attempt.
					Thread.Sleep(500);
					dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "WrongPassword"));
					frmMain.AddLogging(dorlatoLocalization.Get("LogUnsuccessfulLogin"));
					// Clears both the entered pattern and the login password so the next attempt
					// starts empty.
					this.myVkPanel.ResetVkBase();
					this.myVkPanel.ResetLoginPassword();

					Thread.Sleep(500);
					this.Invalidate();
				}
			}

				}

		private void miClear_Click(object sender, System.EventArgs e)
		{
			this.myVkPanel.ResetVkBase();
			// The login password is reset only in login mode; in other modes only the pattern is
			// cleared.
			if (this.myVkPanel.vkMode == vkBase.tVKMode.vkmLogin) this.myVkPanel.ResetLoginPassword();
			this.Invalidate();
		}

		/// <summary>
		/// During a file run this exits at once. With no settings file it also exits. Otherwise it
		/// asks for confirmation: a Yes in login mode exits, and a Yes in any other mode only hides
		/// the form.
		/// </summary>
		private void CancelAction()
		{
			dorlatoUtil.SIPEnabled = false;
			if (this.CryptFile != "")
			{
				Application.Exit();
			}
			else
			{
				if (SettingsFileFound())
				{
					DialogResult result = dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "CancelAction"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					if (result == DialogResult.Yes)
					{                                           
						if (this.myVkPanel.vkMode == vkBase.tVKMode.vkmLogin) 
						{
							this.myVkPanel.ResetLoginPassword();
							Application.Exit();
						}
						this.Hide();
					}
				}
				else
				{
					Application.Exit();
				}
			}
		}

		private void miCancel_Click(object sender, System.EventArgs e)
		{
			this.CancelAction();
		}

		/// <summary>
		/// The panel derives the crypt password from LoginPassword, so the result depends on a
		/// login having been entered.
		/// </summary>
		public string GetCryptPassword()
		{
			return this.myVkPanel.GetCryptPassword(this.myVkPanel.LoginPassword);
		}

		public int GetCryptIdentifier()
		{
			return this.myVkPanel.GetCryptIdentifier();
		}

		public bool SettingsFileFound()
		{
			return System.IO.File.Exists(this.myVkPanel.VkDataFilenamePath);
		}

		public string GetLoginPassword()
		{
			return this.myVkPanel.LoginPassword;
		}

		public dorlato.vkBase.tVKMode vkMode
		{
			set
			{
				myVkPanel.vkMode = value;
			}
			get
			{
				return myVkPanel.vkMode;
			}
		}


		public void RefreshVkData()
		{
			this.myVkPanel.LoadVKDataFile();
		}
				
		/// <summary>
		/// Keeps the panel filling the form and rebuilds its layout for the new size.
		/// </summary>
		private void frmLogin_Resize(object sender, System.EventArgs e)
		{
			this.myVkPanel.Height = this.Height;
			this.myVkPanel.Width = this.Width;
			myVkPanel.InitPanel();
		}

		private void miCancelAction_Click(object sender, System.EventArgs e)
		{
			// xCrypt stays null until vkLogin starts the first file run.
			if (this.xCrypt != null) this.xCrypt.btnCancel_Click(this,e);
		}
	}
}

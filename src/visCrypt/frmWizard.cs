/*
 * A multi-step wizard that sets how the login form's panel asks for a password: a picture key,
 * text or PIN. SetMode shows, hides and places controls for each step, scaled by HiResFactor.
 * miNext_Click advances the step held in gxSettingMode. The picture path goes through step 2,
 * where cell size and click options are edited in xVkInfo and written back to the panel. Every
 * path that reaches step 3 shows the login form and hides the wizard. Init must run before the
 * wizard is shown again, because it reloads xVkInfo from the panel and resets to step 1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using dorlato;

namespace visCrypt
{
	/// <summary>
	/// Summary description for frmWizard.
	/// </summary>
	public class frmWizard : System.Windows.Forms.Form
	{
		/// <summary>
		/// Step 1 picks the login type, step 2 edits the picture-key settings, and step 3 is
		/// password entry on the login form. SetMode has no layout branch for step 3.
		/// </summary>
		public enum tSettingMode
		{
			smStep1 = 0,
			smStep2,
			smStep3
		};

		/// <summary>
		/// Read by miNext_Click to decide what the Next item does.
		/// </summary>
		tSettingMode gxSettingMode = tSettingMode.smStep1;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.RadioButton optVisKey;
		private System.Windows.Forms.RadioButton optText;
		private System.Windows.Forms.RadioButton optPIN;
		private System.Windows.Forms.Panel pnlTitle;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.PictureBox picPreview;
		private System.Windows.Forms.Label lblCellSize;
		private System.Windows.Forms.CheckBox chkClickHint;
		private System.Windows.Forms.CheckBox chkFastLogin;
		private System.Windows.Forms.NumericUpDown numCellSize;
		private System.Windows.Forms.PictureBox picCircle;
		/// <summary>
		/// The wizard drives this form's panel, setting its mode, initialising it, loading pictures
		/// and exchanging info, and it shows this form for password entry.
		/// </summary>
		private frmLogin frmLogin;
		private System.Windows.Forms.CheckBox chkClickSound;
		private System.Drawing.Bitmap bmpCircle;
		private System.Windows.Forms.MenuItem miNext;
		private System.Windows.Forms.MenuItem miCancel;
		private System.Windows.Forms.RadioButton optStandard;
		private System.Windows.Forms.RadioButton optUserDefined;
		private System.Windows.Forms.Panel pnlTop;
		/// <summary>
		/// Settings read from the panel in Init, edited in step 2 and stored back with
		/// SetVisKeyInfo.
		/// </summary>
		private vkBase.tVisKeyInfo xVkInfo;

		public frmWizard(frmLogin frmPWDParam)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			dorlatoUtil.ResizeFormToHiRes(this);
			dorlatoLocalization.LocalizeObject(this);

			// Remember the form to the user defined password interface
			frmLogin = frmPWDParam;

			// Reloads the panel data only when a settings file exists, before Init reads the
			// panel's info.
			if (frmLogin.SettingsFileFound())
				frmLogin.RefreshVkData();

			// Must exist before Init, because Init calls numCellSize_ValueChanged, which draws
			// into this bitmap.
			bmpCircle = new Bitmap(picCircle.Width,picCircle.Height);
			Init();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			if (disposing)
				bmpCircle.Dispose();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.miNext = new System.Windows.Forms.MenuItem();
            this.optVisKey = new System.Windows.Forms.RadioButton();
            this.optText = new System.Windows.Forms.RadioButton();
            this.optPIN = new System.Windows.Forms.RadioButton();
            this.lblTitle = new System.Windows.Forms.Label();
            this.picPreview = new System.Windows.Forms.PictureBox();
            this.lblCellSize = new System.Windows.Forms.Label();
            this.chkClickHint = new System.Windows.Forms.CheckBox();
            this.chkClickSound = new System.Windows.Forms.CheckBox();
            this.chkFastLogin = new System.Windows.Forms.CheckBox();
            this.numCellSize = new System.Windows.Forms.NumericUpDown();
            this.picCircle = new System.Windows.Forms.PictureBox();
            this.optStandard = new System.Windows.Forms.RadioButton();
            this.optUserDefined = new System.Windows.Forms.RadioButton();
            this.pnlTop = new System.Windows.Forms.Panel();
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.Black;
            this.pnlTitle.Location = new System.Drawing.Point(0, 24);
            this.pnlTitle.Size = new System.Drawing.Size(240, 1);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miCancel);
            this.mainMenu1.MenuItems.Add(this.miNext);
            // 
            // miCancel
            // 
            this.miCancel.Text = "Abbrechen";
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // miNext
            // 
            this.miNext.Text = "Weiter";
            this.miNext.Click += new System.EventHandler(this.miNext_Click);
            // 
            // optVisKey
            // 
            this.optVisKey.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.optVisKey.Location = new System.Drawing.Point(16, 32);
            this.optVisKey.Size = new System.Drawing.Size(168, 24);
            this.optVisKey.Text = "visKey Bildpasswort";
            // 
            // optText
            // 
            this.optText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.optText.Location = new System.Drawing.Point(16, 56);
            this.optText.Size = new System.Drawing.Size(120, 24);
            this.optText.Text = "Textpasswort";
            // 
            // optPIN
            // 
            this.optPIN.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.optPIN.Location = new System.Drawing.Point(16, 80);
            this.optPIN.Size = new System.Drawing.Size(120, 24);
            this.optPIN.Text = "PIN-Passwort";
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.Navy;
            this.lblTitle.Location = new System.Drawing.Point(8, 6);
            this.lblTitle.Size = new System.Drawing.Size(224, 16);
            this.lblTitle.Text = "Bitte wählen Sie den Login-Typ";
            // 
            // picPreview
            // 
            this.picPreview.Location = new System.Drawing.Point(152, 128);
            this.picPreview.Size = new System.Drawing.Size(80, 96);
            this.picPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // lblCellSize
            // 
            this.lblCellSize.Location = new System.Drawing.Point(8, 160);
            this.lblCellSize.Size = new System.Drawing.Size(120, 16);
            this.lblCellSize.Text = "Eingabegenauigkeit";
            this.lblCellSize.Visible = false;
            // 
            // chkClickHint
            // 
            this.chkClickHint.Location = new System.Drawing.Point(8, 200);
            this.chkClickHint.Size = new System.Drawing.Size(136, 16);
            this.chkClickHint.Text = "Klickposition anzeigen";
            // 
            // chkClickSound
            // 
            this.chkClickSound.Location = new System.Drawing.Point(8, 224);
            this.chkClickSound.Size = new System.Drawing.Size(136, 16);
            this.chkClickSound.Text = "Klickton abspielen";
            // 
            // chkFastLogin
            // 
            this.chkFastLogin.Location = new System.Drawing.Point(8, 248);
            this.chkFastLogin.Size = new System.Drawing.Size(136, 16);
            this.chkFastLogin.Text = "Schnelle Anmeldung";
            // 
            // numCellSize
            // 
            this.numCellSize.Increment = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numCellSize.Location = new System.Drawing.Point(8, 176);
            this.numCellSize.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numCellSize.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numCellSize.Size = new System.Drawing.Size(104, 20);
            this.numCellSize.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numCellSize.ValueChanged += new System.EventHandler(this.numCellSize_ValueChanged);
            // 
            // picCircle
            // 
            this.picCircle.Location = new System.Drawing.Point(168, 32);
            this.picCircle.Size = new System.Drawing.Size(64, 64);
            // 
            // optStandard
            // 
            this.optStandard.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.optStandard.Location = new System.Drawing.Point(16, 112);
            this.optStandard.Size = new System.Drawing.Size(144, 24);
            this.optStandard.Text = "Standardeinstellung";
            // 
            // optUserDefined
            // 
            this.optUserDefined.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.optUserDefined.Location = new System.Drawing.Point(16, 134);
            this.optUserDefined.Size = new System.Drawing.Size(136, 24);
            this.optUserDefined.Text = "Benutzerdefiniert";
            this.optUserDefined.CheckedChanged += new System.EventHandler(this.optUserDefined_CheckedChanged);
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.White;
            this.pnlTop.Controls.Add(this.lblTitle);
            this.pnlTop.Size = new System.Drawing.Size(240, 24);
            // 
            // frmWizard
            // 
            this.BackColor = System.Drawing.Color.LightCyan;
            this.Controls.Add(this.optUserDefined);
            this.Controls.Add(this.optStandard);
            this.Controls.Add(this.picCircle);
            this.Controls.Add(this.numCellSize);
            this.Controls.Add(this.chkFastLogin);
            this.Controls.Add(this.chkClickSound);
            this.Controls.Add(this.chkClickHint);
            this.Controls.Add(this.lblCellSize);
            this.Controls.Add(this.picPreview);
            this.Controls.Add(this.optPIN);
            this.Controls.Add(this.optText);
            this.Controls.Add(this.optVisKey);
            this.Controls.Add(this.pnlTitle);
            this.Controls.Add(this.pnlTop);
            this.Menu = this.mainMenu1;
            this.Text = "visCrypt - Assistent";
            this.Resize += new System.EventHandler(this.frmWizard_Resize);
        }
		#endregion

		/// <summary>
		/// Called from the constructor and after a confirmed cancel, so each time the wizard is
		/// reopened it starts on step 1 with the panel's current values.
		/// </summary>
		private void Init()
		{
			// Get visKey parameters
			xVkInfo = frmLogin.myVkPanel.GetVisKeyInfo();

			// Set visKey to define mode
			frmLogin.vkMode = vkBase.tVKMode.vkmDefine;

			// Begin step 1: Select key board type
			gxSettingMode = tSettingMode.smStep1;

			// Set setting editing controls with information from visKey
			numCellSize.Value = xVkInfo.nCellSize;
			// Called directly so the circle is drawn even when the assigned value equals the
			// current one and NumericUpDown raises no ValueChanged.
			numCellSize_ValueChanged(null, null);
			// Flags are stored as bytes, where only 1 counts as on.
			chkClickHint.Checked = (xVkInfo.yClickHint == 1);
			chkFastLogin.Checked = (xVkInfo.yFastLogin == 1);
			chkClickSound.Checked = (xVkInfo.yClickSound == 1);
			picPreview.Image = null;

			SetMode(tSettingMode.smStep1);
		}

		private void SetMode(tSettingMode xMode)
		{
			// Positions are designed for the base resolution and multiplied by this factor, e.g. a
			// factor of 2 places optPIN at top 204.
			int nFactor = dorlatoUtil.HiResFactor;
			int nLeft = 16 * nFactor;

			// Remember current mode and update it
			gxSettingMode = xMode;

			// Disable SIP while we are manually changing the UI
			dorlatoUtil.SIPEnabled = false;

			if (xMode == tSettingMode.smStep1)
			{
				// Init settings title bar
				lblTitle.Text = dorlatoLocalization.Get(this, "step1");
				pnlTitle.Width = ClientSize.Width;

				optPIN.Left = nLeft;
				optPIN.Top = 102 * nFactor;
				optPIN.Visible = true;

				optText.Left = nLeft;
				optText.Top = 72 * nFactor;
				optText.Visible = true;

				optVisKey.Left = nLeft;
				optVisKey.Top = 40 * nFactor;
				optVisKey.Visible = true;

				optStandard.Visible = false;
				optUserDefined.Visible = false;
				
				lblCellSize.Visible  = false;
				numCellSize.Visible  = false;
				chkClickHint.Visible = false;
				chkClickSound.Visible = false;
				chkFastLogin.Visible = false;

				picCircle.Visible = false;
				picPreview.Visible = false;
			}
			else if (xMode == tSettingMode.smStep2)
			{
				// Init settings title bar
				lblTitle.Text = dorlatoLocalization.Get(this, "step2");

				optPIN.Visible = false;
				optText.Visible = false;
				optVisKey.Visible = false;

				optStandard.Top = 30 * nFactor;
				optStandard.Left = nLeft;
				optStandard.Visible = true;

				optUserDefined.Top = 54 * nFactor;
				optUserDefined.Left = nLeft;
				optUserDefined.Visible = true;

				lblCellSize.Left = nLeft;
				lblCellSize.Top = 80 * nFactor;
				lblCellSize.Visible  = true;

				numCellSize.Left = nLeft;
				numCellSize.Top = 96 * nFactor;
				numCellSize.Visible  = true;
				// The settings controls are editable only for the user-defined choice.
				// optUserDefined_CheckedChanged re-runs this branch, so toggling the option
				// updates them.
				numCellSize.Enabled = optUserDefined.Checked;

				chkClickHint.Left = nLeft;
				chkClickHint.Top = 126 * nFactor;
				chkClickHint.Visible = true;
				chkClickHint.Enabled = optUserDefined.Checked;

				chkClickSound.Left = nLeft;
				chkClickSound.Top = 146 * nFactor;
				chkClickSound.Visible = true;
				chkClickSound.Enabled = optUserDefined.Checked;

				chkFastLogin.Left = nLeft;
				chkFastLogin.Top = 166 * nFactor;
				chkFastLogin.Visible = true;
				chkFastLogin.Enabled = optUserDefined.Checked;

				picCircle.Left = 172 * nFactor;
				picCircle.Top = 28 * nFactor;
				picCircle.Visible = true;

				picPreview.Left = 158 * nFactor;
				picPreview.Top = 92 * nFactor;
				picPreview.Visible = true;

				// The standard choice forces the defaults: cell size 30, click hint on, sound and
				// fast login off. Setting the value also redraws the circle through ValueChanged.
				if (optStandard.Checked)
				{
					numCellSize.Value = 30;
					chkClickHint.Checked = true;
					chkClickSound.Checked = false;
					chkFastLogin.Checked = false;
				}
			}
		}

		private void miCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult dlgRes = dorlatoUtil.MsgBox(
				dorlatoLocalization.Get(this, "CancelAction"), 
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);

			// Yes resets the wizard through Init and only hides it, so the instance stays
			// reusable. No leaves the current step unchanged.
			if (dlgRes == DialogResult.Yes)
			{
				Init();
				dorlatoUtil.SIPEnabled = false;
				Hide();
			}
		}

		private void PrepareStep2()
		{
			// Load bimap for preview and define height
			picPreview.Image = frmLogin.myVkPanel.GetVisDoor();
			// A landscape or square image keeps its aspect ratio at the box width, e.g. width 80
			// and a 320x240 image give 80*240/320 = 60. A portrait image gets a fixed scaled
			// height of 96.
			if (picPreview.Image.Height <= picPreview.Image.Width)
				picPreview.Height = picPreview.Width * picPreview.Image.Height / picPreview.Image.Width;
			else
				picPreview.Height = 96 * dorlatoUtil.HiResFactor;

			// Check for non default cell size as a replacement for no
			// cell size information in registry
			if (xVkInfo.nCellSize != 30)
				optUserDefined.Checked = true;
			else
			{
				//Enforce check event for this control even it's checked
				optStandard.Checked = true;
				// Processes pending messages after checking optStandard, before the step 2 layout
				// is applied.
				Application.DoEvents();
			}

			SetMode(tSettingMode.smStep2);
		}

		private void miNext_Click(object sender, System.EventArgs e)
		{
			bool bHandled = false;

			if (gxSettingMode == tSettingMode.smStep1)
			{
				// Set visKey to selected mode
				if (optVisKey.Checked)
				{
					// Set visKey to visKey mode
					frmLogin.myVkPanel.PWDMode = vkBase.tPWDMode.pmViskey;
					frmLogin.myVkPanel.InitPanel();

					// Ask user if he has to change image
					if (frmLogin.myVkPanel.GetVisDoor() != null)
					{
						DialogResult dlgRes;
						dlgRes = dorlatoUtil.MsgBox(
							dorlatoLocalization.Get(this, "KeepCurrentPicture"), 
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question);

						if (dlgRes == DialogResult.Yes)
						{
							// Prepare step 2, no image loading neccessary
							bHandled = true;
							PrepareStep2();
						}
					}

					// Let user define new pictures
					if (!bHandled)
					{
						dorlatoUtil.MsgBox(
							dorlatoLocalization.Get(this, "SelectPicture"));

						// Set to true around LoadPictureFromFile and reset to false afterwards,
						// whatever the outcome.
						Config.ReadPicturesFailed = true;

						// If loading fails, the wizard stays on step 1.
						if (frmLogin.myVkPanel.LoadPictureFromFile())
						{
							Cursor.Current = Cursors.Default;
							PrepareStep2();
						}
					}

					Config.ReadPicturesFailed = false;
				} 
				else if (optText.Checked)
				{
					// Set visKey to alphanumeric mode
					frmLogin.myVkPanel.PWDMode = vkBase.tPWDMode.pmAlpha;
					frmLogin.myVkPanel.InitPanel();

					// Proceed with password definition
					SetMode(tSettingMode.smStep3);
					// After the message, the panel is initialised again before the login form is
					// shown for entering the new password.
					dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "DefinePassword")); 
					frmLogin.myVkPanel.InitPanel();
					frmLogin.Show();

				} 
				else if (optPIN.Checked)
				{
					// Set visKey to PIN mode
					frmLogin.myVkPanel.PWDMode = vkBase.tPWDMode.pmPIN;
					frmLogin.myVkPanel.InitPanel();

					// Proceed with password definition
					SetMode(tSettingMode.smStep3);
					dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "DefinePassword"));
					frmLogin.myVkPanel.InitPanel();
					frmLogin.Show();
				}
				else
				{
					dorlatoUtil.MsgBox(
						dorlatoLocalization.Get(this, "NoLoginTypeSelected"));
					// With no type selected, the wizard stays on step 1.
					return;
				}
			}
			else if (gxSettingMode == tSettingMode.smStep2)
			{
				// Update visKey information (picture already changed by checkbox event)
				xVkInfo.yClickHint = chkClickHint.Checked ? (byte)1 : (byte)0;
				xVkInfo.yClickSound = chkClickSound.Checked ? (byte)1 : (byte)0;
				xVkInfo.yFastLogin = chkFastLogin.Checked ? (byte)1 : (byte)0;
				xVkInfo.nCellSize = (short)numCellSize.Value;
				frmLogin.myVkPanel.SetVisKeyInfo(xVkInfo);

				SetMode(tSettingMode.smStep3);
				dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "DefinePassword"));
				frmLogin.Show();
			}

			// Close wizard after password definition step
			if (gxSettingMode == tSettingMode.smStep3)
				Hide();
		}

		/// <summary>
		/// Clears the bitmap to the form's back colour and draws three circles of about nVal
		/// diameter centred in picCircle, forming a ring about 3 pixels thick. E.g. a 64 box and
		/// nVal 30 give origin 32-15=17 with sizes 29 and 30, plus an inner circle at 18 with size
		/// 28.
		/// </summary>
		private void numCellSize_ValueChanged(object sender, System.EventArgs e)
		{
			int nVal = (int)numCellSize.Value;

			Pen pen = new Pen(Color.DarkBlue);
			Brush brush = new SolidBrush(BackColor);

			// Draw everything on bitmap now
			Graphics gr = Graphics.FromImage(bmpCircle);

			gr.FillRectangle(brush, 0, 0, bmpCircle.Width, bmpCircle.Height);		
			gr.DrawEllipse(pen, 
				(picCircle.Width)/2 - (nVal/2),
				(picCircle.Height)/2 - (nVal/2),
				nVal-1, nVal-1);
			gr.DrawEllipse(pen, 
				(picCircle.Width)/2 - (nVal/2),
				(picCircle.Height)/2 - (nVal/2),
				nVal, nVal);
			gr.DrawEllipse(pen, 
				(picCircle.Width)/2 - (nVal/2)+1,
				(picCircle.Height)/2 - (nVal/2)+1,
				nVal-2, nVal-2);

			// The pen, brush and graphics are created per call and released here, while the bitmap
			// itself is reused.
			pen.Dispose();
			brush.Dispose();
			gr.Dispose();

			// Assign bitmap to picturebox
			picCircle.Image = bmpCircle;
		}

		/// <summary>
		/// Fires on both check and uncheck, so switching between standard and user-defined re-runs
		/// the step 2 layout.
		/// </summary>
		private void optUserDefined_CheckedChanged(object sender, System.EventArgs e)
		{
			//User wants to select user specific options -> activate controls
			SetMode(tSettingMode.smStep2);
		}

		private void frmWizard_Resize(object sender, System.EventArgs e)
		{
			// Keeps the white title area and the black separator line as wide as the form.
			pnlTop.Width = Width;
			pnlTitle.Width = Width;
		}
	}
}

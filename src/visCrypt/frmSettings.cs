/*
 * Settings dialog that copies stored Config values into its controls when it is built and writes
 * them back only when Save is chosen. The constructor builds the controls, adapts them to the
 * screen and language, then fills the language and shutdown lists and reads Config. Save maps the
 * combo box indexes back to Config values and hides the form. Cancel hides it only after the user
 * confirms, leaving Config unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace visCrypt
{
	#region Settings form for basic configuration
	/*****************************************************
	* frmSettings
	* -----------
	* Settings form 
	*****************************************************/
	public class frmSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel pnlTitle;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.MenuItem miCancel;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.CheckBox chkExecute;
		private System.Windows.Forms.CheckBox chkDelete;
		private System.Windows.Forms.Label lblLanguage;
		private System.Windows.Forms.ComboBox cboLanguage;
        private System.Windows.Forms.Label lblShutdown;
        private System.Windows.Forms.ComboBox cboShutdown;
        private System.Windows.Forms.Label lblFontsize;
        private System.Windows.Forms.NumericUpDown numFontsize;
        private System.Windows.Forms.CheckBox chkEnableLogging;
        private System.Windows.Forms.CheckBox chkInstantReencrypt;
        private MenuItem miOK;
        /// <summary>
        /// Read from Config in Init and written back unchanged in miOK_Click; no control on this
        /// form edits it.
        /// </summary>
        private int iReencryptTimer = 0;
		
		public frmSettings()
		{
			InitializeComponent();
            // Resizing and localizing act on the controls created by InitializeComponent, so both
            // must come after it.
            dorlato.dorlatoUtil.ResizeFormToHiRes(this);    // Detect if screen is 800x600 one
			dorlato.dorlatoLocalization.LocalizeObject(this);
            this.Init();
		}

		/// <summary>
		/// Benutzte Ressourcen bereinigen
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.pnlTitle = new System.Windows.Forms.Panel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.miOK = new System.Windows.Forms.MenuItem();
			this.lblTitle = new System.Windows.Forms.Label();
			this.chkExecute = new System.Windows.Forms.CheckBox();
			this.chkDelete = new System.Windows.Forms.CheckBox();
			this.numFontsize = new System.Windows.Forms.NumericUpDown();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.lblLanguage = new System.Windows.Forms.Label();
			this.cboLanguage = new System.Windows.Forms.ComboBox();
			this.lblShutdown = new System.Windows.Forms.Label();
			this.cboShutdown = new System.Windows.Forms.ComboBox();
			this.lblFontsize = new System.Windows.Forms.Label();
			this.chkEnableLogging = new System.Windows.Forms.CheckBox();
			this.chkInstantReencrypt = new System.Windows.Forms.CheckBox();
			// 
			// pnlTitle
			// 
			this.pnlTitle.BackColor = System.Drawing.Color.Black;
			this.pnlTitle.Location = new System.Drawing.Point(0, 24);
			this.pnlTitle.Size = new System.Drawing.Size(240, 1);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.miOK);
			this.mainMenu1.MenuItems.Add(this.miCancel);
			// 
			// miCancel
			// 
			this.miCancel.Text = "Abbrechen";
			this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
			// 
			// miOK
			// 
			this.miOK.Text = "Speichern";
			this.miOK.Click += new System.EventHandler(this.miOK_Click);
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblTitle.ForeColor = System.Drawing.Color.Navy;
			this.lblTitle.Location = new System.Drawing.Point(8, 6);
			this.lblTitle.Size = new System.Drawing.Size(224, 16);
			this.lblTitle.Text = "Einstellungen";
			// 
			// chkExecute
			// 
			this.chkExecute.Location = new System.Drawing.Point(8, 104);
			this.chkExecute.Size = new System.Drawing.Size(232, 16);
			this.chkExecute.Text = "Datei nach Entschlüsselung starten";
			// 
			// chkDelete
			// 
			this.chkDelete.Location = new System.Drawing.Point(8, 140);
			this.chkDelete.Size = new System.Drawing.Size(232, 16);
			this.chkDelete.Text = "Originaldatei nach Verarbeitung löschen";
			// 
			// numFontsize
			// 
			this.numFontsize.Location = new System.Drawing.Point(112, 74);
			this.numFontsize.Maximum = new Decimal(new int[] {
            12,
            0,
            0,
            0});
			this.numFontsize.Minimum = new Decimal(new int[] {
            8,
            0,
            0,
            0});
			this.numFontsize.Size = new System.Drawing.Size(120, 20);
			this.numFontsize.Value = new Decimal(new int[] {
            9,
            0,
            0,
            0});
			this.numFontsize.ValueChanged += new System.EventHandler(this.numFontsize_ValueChanged);
			// 
			// pnlTop
			// 
			this.pnlTop.BackColor = System.Drawing.Color.White;
			this.pnlTop.Controls.Add(this.lblTitle);
			this.pnlTop.Size = new System.Drawing.Size(240, 24);
			// 
			// lblLanguage
			// 
			this.lblLanguage.Location = new System.Drawing.Point(8, 31);
			this.lblLanguage.Size = new System.Drawing.Size(96, 16);
			this.lblLanguage.Text = "Sprache:";
			// 
			// cboLanguage
			// 
			this.cboLanguage.Location = new System.Drawing.Point(112, 30);
			this.cboLanguage.Size = new System.Drawing.Size(120, 21);
			// 
			// lblShutdown
			// 
			this.lblShutdown.Location = new System.Drawing.Point(8, 52);
			this.lblShutdown.Size = new System.Drawing.Size(104, 16);
			this.lblShutdown.Text = "Ausschalten nach:";
			// 
			// cboShutdown
			// 
			this.cboShutdown.Location = new System.Drawing.Point(112, 52);
			this.cboShutdown.Size = new System.Drawing.Size(120, 21);
			// 
			// lblFontsize
			// 
			this.lblFontsize.Location = new System.Drawing.Point(8, 74);
			this.lblFontsize.Size = new System.Drawing.Size(104, 16);
			this.lblFontsize.Text = "Schriftgröße:";
			// 
			// chkEnableLogging
			// 
			this.chkEnableLogging.Location = new System.Drawing.Point(8, 158);
			this.chkEnableLogging.Size = new System.Drawing.Size(232, 16);
			this.chkEnableLogging.Text = "Logging einschalten";
			// 
			// chkInstantReencrypt
			// 
			this.chkInstantReencrypt.Location = new System.Drawing.Point(8, 122);
			this.chkInstantReencrypt.Size = new System.Drawing.Size(232, 16);
			this.chkInstantReencrypt.Text = "Datei direkt wieder verschlüsseln";
			// 
			// frmSettings
			// 
			this.BackColor = System.Drawing.Color.LightCyan;
			this.Controls.Add(this.chkInstantReencrypt);
			this.Controls.Add(this.chkEnableLogging);
			this.Controls.Add(this.lblFontsize);
			this.Controls.Add(this.cboShutdown);
			this.Controls.Add(this.lblShutdown);
			this.Controls.Add(this.cboLanguage);
			this.Controls.Add(this.lblLanguage);
			this.Controls.Add(this.numFontsize);
			this.Controls.Add(this.chkDelete);
			this.Controls.Add(this.chkExecute);
			this.Controls.Add(this.pnlTitle);
			this.Controls.Add(this.pnlTop);
			this.Menu = this.mainMenu1;
			this.Text = "visCrypt - Einstellungen";
			this.Resize += new System.EventHandler(this.frmSettings_Resize);

		}

        private void Init()
        {
			// This combobox needs dynamic placeholders
			this.cboLanguage.Items.Add(dorlato.dorlatoLocalization.Get(this, "SystemSetting"));
			this.cboLanguage.Items.Add("English");
			this.cboLanguage.Items.Add("Deutsch");
			// LanguageRaw is checked for LANGUAGE_SYSTEM; otherwise Language is used. Any other
			// code leaves nothing selected.
			if (Config.LanguageRaw==Config.LANGUAGE_SYSTEM)
				this.cboLanguage.SelectedIndex = 0;
			else 
			{
				string sLang = Config.Language;
				if (sLang=="en")
					this.cboLanguage.SelectedIndex = 1;
				else if (sLang=="de")
					this.cboLanguage.SelectedIndex = 2;
			}

			this.cboShutdown.Items.Add(dorlato.dorlatoLocalization.Get(this, "Never"));
			this.cboShutdown.Items.Add(dorlato.dorlatoLocalization.Get(this, "1Minute"));
			this.cboShutdown.Items.Add(dorlato.dorlatoLocalization.Get(this, "5Minutes"));
			this.cboShutdown.Items.Add(dorlato.dorlatoLocalization.Get(this, "15Minutes"));
			this.cboShutdown.Items.Add(dorlato.dorlatoLocalization.Get(this, "60Minutes"));
			// The stored value is used directly as the list index, so these five items must keep
			// their order, from 0 for Never to 4 for sixty minutes.
			this.cboShutdown.SelectedIndex = Config.ShutdownAfterTime;

			// Must lie within the 8 to 12 range set in InitializeComponent; NumericUpDown throws
			// for values outside Minimum and Maximum.
			this.numFontsize.Value = Config.ListFontSize;
			this.chkExecute.Checked = Config.ExecuteOnDecrypt;
			this.chkInstantReencrypt.Checked = Config.InstantReencrypt;
			this.chkDelete.Checked = Config.DeleteOrgFileAfterCrypt;
			this.chkEnableLogging.Checked = Config.EnableLogging;
			this.iReencryptTimer = Config.ReencryptTimer;
        }
		#region Private handlers

		// Events
		private void miCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult xAct = dorlato.dorlatoUtil.MsgBox(
				dorlato.dorlatoLocalization.Get(this, "CancelAction"), 
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question);

			// Any answer other than Yes leaves the form open with its edits.
			if (xAct == DialogResult.Yes)
				this.Hide();
		}

		private void miOK_Click(object sender, System.EventArgs e)
		{
			Config.ExecuteOnDecrypt = this.chkExecute.Checked;
			Config.InstantReencrypt = this.chkInstantReencrypt.Checked;
			Config.DeleteOrgFileAfterCrypt = this.chkDelete.Checked;
			Config.EnableLogging = this.chkEnableLogging.Checked;
			Config.ListFontSize = (int)this.numFontsize.Value;
			Config.ReencryptTimer = iReencryptTimer;

			// Index -1, left when Init met an unknown language code and the user picked nothing,
			// matches no case and keeps Config.Language unchanged.
			switch (this.cboLanguage.SelectedIndex)
			{
				case 0: 
					Config.Language = Config.LANGUAGE_SYSTEM;
					break;
				case 1: 
					Config.Language = "en";
					break;
				case 2: 
					Config.Language = "de";
					break;
			}
			Config.ShutdownAfterTime = this.cboShutdown.SelectedIndex;
			dorlato.dorlatoUtil.MsgBox(dorlato.dorlatoLocalization.Get(this, "SettingsSaved"));
			// Hiding instead of closing keeps the form and its control values for the next
			// showing.
			this.Hide();
		}

		private void optUserDefined_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		private void frmSettings_Resize(object sender, System.EventArgs e)
		{
			// The white header panel and the 1-pixel black line below it follow the form width.
			this.pnlTop.Width = this.Width;
			this.pnlTitle.Width = this.Width;
		}
		#endregion

		private void numFontsize_ValueChanged(object sender, EventArgs e)
		{
		}
	}
	#endregion
}

/*
 * Shows one file's name, folder, size, creation and last-write times and its archive and read-only
 * attributes in a form that only displays them. The constructor stores the full path and calls
 * Init, which reads a FileInfo and fills the value labels. The resize handler widens the header
 * panels and the name and path labels, then calls Init again so the folder text is refitted to the
 * new width. The attribute check boxes are disabled, and the Cancel menu item hides the form
 * instead of closing it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace visCrypt
{
	/// <summary>
	/// Displays all relevant information about a single file:
	/// Date and time of creation and last change, file size, storage path, attibutes
	/// </summary>
	public class frmFileinfo : System.Windows.Forms.Form
	{
		#region Private members
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel pnlTitle;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.MenuItem miCancel;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.CheckBox chkArchive;
		private System.Windows.Forms.CheckBox chkReadonly;
		private System.Windows.Forms.Label lblFilename;
		private System.Windows.Forms.Label lblFilenameValue;
		private System.Windows.Forms.Label lblPath;
		private System.Windows.Forms.Label lblPathValue;
		private System.Windows.Forms.Label lblSizeValue;
		private System.Windows.Forms.Label lblSize;
		private System.Windows.Forms.Label lblCreateValue;
		private System.Windows.Forms.Label lblCreate;
		private System.Windows.Forms.Label lblChangeValue;
		private System.Windows.Forms.Label lblChange;
		// Full file name with path:
		private string sFilename = "";

		#endregion



		/// <summary>
		/// Init runs after the layout and localization calls, so the path is fitted against the
		/// label width that is in effect at that point.
		/// </summary>
		public frmFileinfo(string sFile)
		{
			InitializeComponent();
			dorlato.dorlatoUtil.ResizeFormToHiRes(this);
			dorlato.dorlatoLocalization.LocalizeObject(this);
			sFilename = sFile;
			Init(sFilename);
		}


		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			this.pnlTitle = new System.Windows.Forms.Panel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblFilename = new System.Windows.Forms.Label();
			this.chkArchive = new System.Windows.Forms.CheckBox();
			this.chkReadonly = new System.Windows.Forms.CheckBox();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.lblFilenameValue = new System.Windows.Forms.Label();
			this.lblPath = new System.Windows.Forms.Label();
			this.lblPathValue = new System.Windows.Forms.Label();
			this.lblSizeValue = new System.Windows.Forms.Label();
			this.lblSize = new System.Windows.Forms.Label();
			this.lblCreateValue = new System.Windows.Forms.Label();
			this.lblCreate = new System.Windows.Forms.Label();
			this.lblChangeValue = new System.Windows.Forms.Label();
			this.lblChange = new System.Windows.Forms.Label();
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
			// 
			// miCancel
			// 
			this.miCancel.Text = "Abbrechen";
			this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblTitle.ForeColor = System.Drawing.Color.Navy;
			this.lblTitle.Location = new System.Drawing.Point(8, 6);
			this.lblTitle.Size = new System.Drawing.Size(224, 16);
			this.lblTitle.Text = "Dateiinformation";
			// 
			// lblFilename
			// 
			this.lblFilename.Location = new System.Drawing.Point(8, 40);
			this.lblFilename.Size = new System.Drawing.Size(64, 16);
			this.lblFilename.Text = "Dateiname:";
			// 
			// chkArchive
			// 
			this.chkArchive.Enabled = false;
			this.chkArchive.Location = new System.Drawing.Point(8, 160);
			this.chkArchive.Size = new System.Drawing.Size(64, 16);
			this.chkArchive.Text = "Archiv";
			// 
			// chkReadonly
			// 
			this.chkReadonly.Enabled = false;
			this.chkReadonly.Location = new System.Drawing.Point(72, 160);
			this.chkReadonly.Size = new System.Drawing.Size(72, 16);
			this.chkReadonly.Text = "Nur lesen";
			// 
			// pnlTop
			// 
			this.pnlTop.BackColor = System.Drawing.Color.White;
			this.pnlTop.Controls.Add(this.lblTitle);
			this.pnlTop.Size = new System.Drawing.Size(240, 24);
			// 
			// lblFilenameValue
			// 
			this.lblFilenameValue.Location = new System.Drawing.Point(72, 40);
			this.lblFilenameValue.Size = new System.Drawing.Size(167, 16);
			this.lblFilenameValue.Text = "Eingabegenauigkeit";
			// 
			// lblPath
			// 
			this.lblPath.Location = new System.Drawing.Point(8, 64);
			this.lblPath.Size = new System.Drawing.Size(64, 16);
			this.lblPath.Text = "Pfad:";
			// 
			// lblPathValue
			// 
			this.lblPathValue.Location = new System.Drawing.Point(72, 64);
			this.lblPathValue.Size = new System.Drawing.Size(167, 16);
			this.lblPathValue.Text = "Eingabegenauigkeit";
			// 
			// lblSizeValue
			// 
			this.lblSizeValue.Location = new System.Drawing.Point(72, 88);
			this.lblSizeValue.Size = new System.Drawing.Size(167, 16);
			this.lblSizeValue.Text = "Eingabegenauigkeit";
			// 
			// lblSize
			// 
			this.lblSize.Location = new System.Drawing.Point(8, 88);
			this.lblSize.Size = new System.Drawing.Size(64, 16);
			this.lblSize.Text = "Größe:";
			// 
			// lblCreateValue
			// 
			this.lblCreateValue.Location = new System.Drawing.Point(72, 112);
			this.lblCreateValue.Size = new System.Drawing.Size(160, 16);
			this.lblCreateValue.Text = "Eingabegenauigkeit";
			// 
			// lblCreate
			// 
			this.lblCreate.Location = new System.Drawing.Point(8, 112);
			this.lblCreate.Size = new System.Drawing.Size(64, 16);
			this.lblCreate.Text = "Erstellt:";
			// 
			// lblChangeValue
			// 
			this.lblChangeValue.Location = new System.Drawing.Point(72, 136);
			this.lblChangeValue.Size = new System.Drawing.Size(160, 16);
			this.lblChangeValue.Text = "Eingabegenauigkeit";
			// 
			// lblChange
			// 
			this.lblChange.Location = new System.Drawing.Point(8, 136);
			this.lblChange.Size = new System.Drawing.Size(72, 16);
			this.lblChange.Text = "Geändert:";
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.lblChangeValue);
			this.Controls.Add(this.lblChange);
			this.Controls.Add(this.lblCreateValue);
			this.Controls.Add(this.lblCreate);
			this.Controls.Add(this.lblSizeValue);
			this.Controls.Add(this.lblSize);
			this.Controls.Add(this.lblPathValue);
			this.Controls.Add(this.lblPath);
			this.Controls.Add(this.lblFilenameValue);
			this.Controls.Add(this.chkReadonly);
			this.Controls.Add(this.chkArchive);
			this.Controls.Add(this.lblFilename);
			this.Controls.Add(this.pnlTitle);
			this.Controls.Add(this.pnlTop);
			this.Menu = this.mainMenu1;
			this.Text = "visCrypt - Dateiinfo";
			this.Resize += new System.EventHandler(this.frmFileinfo_Resize);
			this.Load += new System.EventHandler(this.frmFileinfo_Load);
		}

		#region Private methods
		private void Init(string sFile)
		{
			FileInfo fiCurFile = new FileInfo(sFile);
			string sPath = "";

			// Filename:
			lblFilenameValue.Text = fiCurFile.Name;
			// The folder text comes from frmMain.GetDirHeader, which is given the width of
			// lblPathValue and the font of lblPath, so it has to be rebuilt whenever that label
			// changes width.
			sPath = frmMain.GetDirHeader(this, fiCurFile.DirectoryName, lblPathValue.Width, lblPath.Font);
			lblPathValue.Text = sPath;
			string sSize = frmMain.MakeFileSizeString(fiCurFile.Length);
			// Shows the formatted size followed by the exact byte count; a 2048-byte file, for
			// example, ends with "(2048 Byte)".
			lblSizeValue.Text = sSize + " (" + fiCurFile.Length.ToString() + " Byte)";
			lblCreateValue.Text = fiCurFile.CreationTime.ToShortDateString() + " " + fiCurFile.CreationTime.ToLongTimeString();
			lblChangeValue.Text = fiCurFile.LastWriteTime.ToShortDateString() + " " + fiCurFile.LastWriteTime.ToLongTimeString();
			// Each box is checked when its bit is set in the attribute flags, so a file with
			// ReadOnly and Archive set checks both boxes.
			chkArchive.Checked = (((fiCurFile.Attributes & FileAttributes.Archive) == FileAttributes.Archive));
			chkReadonly.Checked = (((fiCurFile.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly));
		}


		private void miCancel_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}


		private void miOK_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}


		private void frmFileinfo_Resize(object sender, System.EventArgs e)
		{
			pnlTop.Width = this.Width;
			pnlTitle.Width = this.Width;
			lblFilenameValue.Width = this.Width - lblFilenameValue.Left - 1;
			lblPathValue.Width = this.Width - lblPathValue.Left - 1;
			// Re-reads the file on every resize; if the file no longer exists, reading its Length
			// throws.
			Init(sFilename);

		}
		#endregion

		private void frmFileinfo_Load(object sender, System.EventArgs e)
		{
		
		}

	}
}

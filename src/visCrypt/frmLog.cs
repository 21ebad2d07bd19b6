/*
 * Shows the file named by Config.LogFile in a read-only, non-wrapping text box. The file is read
 * once, in the constructor, so later log writes appear only in a new instance. When the form is
 * activated it focuses the text box, and the focus handler moves the caret to the end so the
 * newest lines are visible.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace visCrypt
{
	/// <summary>
	/// Summary description for frmLog.
	/// </summary>
	public class frmLog : System.Windows.Forms.Form
	{
		#region Private members
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel pnlTitle;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.MenuItem miCancel;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.Panel pnlTop;
		#endregion

		#region Public methods
		public frmLog()
		{
			InitializeComponent();
			dorlato.dorlatoUtil.ResizeFormToHiRes(this);
			dorlato.dorlatoLocalization.LocalizeObject(this);
			Init();
		}


		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		#endregion

		#region Private methods

		private void InitializeComponent()
		{
			this.pnlTitle = new System.Windows.Forms.Panel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.lblTitle = new System.Windows.Forms.Label();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.txtLog = new System.Windows.Forms.TextBox();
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
			this.lblTitle.Text = "Protokoll";
			// 
			// pnlTop
			// 
			this.pnlTop.BackColor = System.Drawing.Color.White;
			this.pnlTop.Controls.Add(this.lblTitle);
			this.pnlTop.Size = new System.Drawing.Size(240, 24);
			// 
			// txtLog
			// 
			this.txtLog.BackColor = System.Drawing.SystemColors.Window;
			this.txtLog.Location = new System.Drawing.Point(0, 24);
			this.txtLog.MaxLength = 65535;
			this.txtLog.Multiline = true;
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtLog.Size = new System.Drawing.Size(240, 245);
			this.txtLog.Text = "";
			this.txtLog.WordWrap = false;
			this.txtLog.GotFocus += new System.EventHandler(this.txtLog_GotFocus);
			// 
			// frmLog
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.txtLog);
			this.Controls.Add(this.pnlTitle);
			this.Controls.Add(this.pnlTop);
			this.Menu = this.mainMenu1;
			this.Text = "visCrypt - Protokoll";
			this.Resize += new System.EventHandler(this.frmLog_Resize);
			this.Activated += new System.EventHandler(this.frmLog_Activated);
		}


		private void Init()
		{
			string sLog = "";
			// sLog starts empty, so the box stays blank if ReadTextFile leaves it unchanged.
			dorlato.dorlatoUtil.ReadTextFile(Config.LogFile, ref sLog);
			txtLog.Text = sLog;
		}


		private void frmLog_Activated(object sender, System.EventArgs e)
		{
			txtLog.Focus();
		}


		private void miCancel_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}


		private void frmLog_Resize(object sender, System.EventArgs e)
		{
			pnlTop.Width = this.Width;
			pnlTitle.Width = this.Width;
			// The box fills the client area below its top offset of 24; a client height of 268
			// gives it a height of 244.
			txtLog.Bounds = new Rectangle(txtLog.Left, txtLog.Top, 
				this.ClientRectangle.Width, this.ClientRectangle.Height - txtLog.Top);
		}


		private void txtLog_GotFocus(object sender, System.EventArgs e)
		{
			// Placing the caret after the last character and scrolling to it brings the end of the
			// log into view.
			txtLog.SelectionStart = txtLog.Text.Length;
			txtLog.ScrollToCaret();
		}
		#endregion
	}
}

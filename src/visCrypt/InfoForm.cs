/*
 * An about dialog that shows the application name, a logo and a multiline help box, and offers a
 * menu to close it or to start registration on the main form passed into the constructor. The
 * constructor loads the layout, localizes it and scales it to high resolution. Only then does it
 * stretch the help box to fill the scaled client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
// .NET
//own
using dorlato;


namespace visCrypt
{
	/// <summary>
	/// Summary description for InfoForm.
	/// </summary>
	public class InfoForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Kept only so the Register menu item can call DoRegistration on the main form.
		/// </summary>
		private frmMain fraMainRef;
		private System.Windows.Forms.TextBox txtHelp;
		private System.Windows.Forms.PictureBox imgLogo;
		private System.Windows.Forms.Label lblAppName;
		private System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.MenuItem miOK;
		private System.Windows.Forms.MenuItem miRegister;
		private System.Windows.Forms.Label lblCopyright;

		public InfoForm(frmMain fraMainRefParam)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			dorlatoLocalization.LocalizeObject(this);

			// Remember main form for adding new key feature
			fraMainRef = fraMainRefParam;

			dorlatoUtil.ResizeFormToHiRes(this);
			
			// Runs after ResizeFormToHiRes so it uses the scaled client size. The box keeps its
			// left and top and spans the full width and the height from its top to the bottom,
			// e.g. top 48 in a 240x268 client gives 240x220.
			txtHelp.Bounds = new Rectangle(
				txtHelp.Left,
				txtHelp.Top, 
				this.ClientRectangle.Width,
				this.ClientRectangle.Height - txtHelp.Top);

			imgLogo.Image = dorlatoUtil.LoadImageRes("dorlato.png");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtHelp = new System.Windows.Forms.TextBox();
			this.imgLogo = new System.Windows.Forms.PictureBox();
			this.lblAppName = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.miOK = new System.Windows.Forms.MenuItem();
			this.miRegister = new System.Windows.Forms.MenuItem();
			// 
			// txtHelp
			// 
			this.txtHelp.BackColor = System.Drawing.SystemColors.Window;
			this.txtHelp.Location = new System.Drawing.Point(0, 48);
			this.txtHelp.Multiline = true;
			this.txtHelp.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtHelp.Size = new System.Drawing.Size(240, 216);
			this.txtHelp.TabStop = false;
			this.txtHelp.Text = "";
			this.txtHelp.GotFocus += new System.EventHandler(this.txtHelp_GotFocus);
			// 
			// imgLogo
			// 
			this.imgLogo.Location = new System.Drawing.Point(8, 8);
			this.imgLogo.Size = new System.Drawing.Size(32, 32);
			this.imgLogo.Click += new System.EventHandler(this.imgLogo_Click);
			// 
			// lblAppName
			// 
			this.lblAppName.Location = new System.Drawing.Point(48, 6);
			this.lblAppName.Size = new System.Drawing.Size(184, 14);
			this.lblAppName.Text = "visCrypt Version 1.0.1";
			// 
			// lblCopyright
			// 
			this.lblCopyright.Location = new System.Drawing.Point(48, 24);
			this.lblCopyright.Size = new System.Drawing.Size(184, 14);
			this.lblCopyright.Text = "© 2007 DORLATO GmbH";
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.Add(this.miOK);
			this.MainMenu.MenuItems.Add(this.miRegister);
			// 
			// miOK
			// 
			this.miOK.Text = "OK";
			this.miOK.Click += new System.EventHandler(this.miOK_Click);
			// 
			// miRegister
			// 
			this.miRegister.Text = "Register";
			this.miRegister.Click += new System.EventHandler(this.miRegister_Click);
			// 
			// InfoForm
			// 
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.lblAppName);
			this.Controls.Add(this.imgLogo);
			this.Controls.Add(this.txtHelp);
			this.Menu = this.MainMenu;
			this.Text = "InfoForm";
		}
		#endregion

		private void miOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void miRegister_Click(object sender, System.EventArgs e)
		{
			fraMainRef.DoRegistration(false);
		}

		private void txtHelp_GotFocus(object sender, System.EventArgs e)
		{
			// Gives focus back to the form whenever the help box receives it, so the box displays
			// text without keeping input focus.
			this.Focus();
		}

		private void imgLogo_Click(object sender, System.EventArgs e)
		{
			// Clicking the logo hands a web address to ExecuteDoc.
			dorlatoUtil.ExecuteDoc("http://www.vendor-software.example");
		}
	}
}

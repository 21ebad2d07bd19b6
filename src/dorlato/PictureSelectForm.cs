/*
 * Lets the user pick one picture file from a folder tree shown as a grid of thumbnails, and
 * returns its full path. Choosing an entry in cboCard sets the root folder. ShowPreview then has
 * ReadPictures collect up to 500 matching paths into sFiles by walking the tree recursively. The
 * tLoader timer turns one path at a time into a PictureSelectBox, scaled by LoadPicture and
 * GetDestRect and placed in pnlContent by its index. Scrolling moves the boxes using that same
 * index, and pnlMark frames the clicked box. Select, or a second click on the selected box, closes
 * the dialog so ShowPreview can read xSelected; Cancel clears it first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace dorlato
{
	public class frmPicSel : Form
	{
		private string gsRootDir;
		/// <summary>
		/// Fixed-size list of up to 500 full paths, filled from index 0 upward, so the first null
		/// entry marks the end for tLoader_Tick.
		/// </summary>
		private string[] sFiles;
		/// <summary>
		/// Number of paths FindPictures stored; it is passed by ref and reset to 0 only in
		/// cboCard_SelectedValueChanged.
		/// </summary>
		private int iPictureCount;
		/// <summary>
		/// Index of the next path in sFiles that tLoader_Tick loads; it is also the slot in
		/// xPictures and decides the grid cell.
		/// </summary>
		private int iPicturePos;
		/// <summary>
		/// Each flag admits one extension in IsValidPicture; all start false, so the caller must
		/// set at least one before ShowPreview or nothing is listed.
		/// </summary>
		public bool yShowBMP, yShowPNG, yShowGIF, yShowJPG;
		/// <summary>
		/// Thumbnail size scaled by HiResFactor; X and Y stay 0 because the same rectangle is the
		/// drawing area inside each thumbnail bitmap and the initial Bounds of each box.
		/// </summary>
		public Rectangle xPicSize;
		private Image xHelp, xRawImage;

		// Aussehen
		private int iMargin=5;
		/// <summary>
		/// Milliseconds counted by tLoader_Tick; a picture loads whenever this reaches a multiple
		/// of iWait.
		/// </summary>
		private int iTimer=0;
		private int iWait=1000;
		private int iColumns=2;

		// Fenster / Picture Controls
		private PictureSelectBox[] xPictures;
		/// <summary>
		/// Box last clicked; null means nothing chosen, which makes ShowPreview return an empty
		/// string.
		/// </summary>
		private PictureSelectBox xSelected=null;
		private MenuItem miSelect;
		private MenuItem miCancel;
		private MainMenu menMain;
		private System.Windows.Forms.Timer tLoader;
		private StatusBar barStatus;
		private System.Windows.Forms.Panel pnlContent;
		private System.Windows.Forms.VScrollBar scrPanel;
		private System.Windows.Forms.Panel pnlMark;
		private System.Windows.Forms.ComboBox cboCard;

		public frmPicSel()
		{
			InitializeComponent();
			FillCombo();
			// Two thumbnails side by side in the content panel
			xPicSize = new Rectangle(0, 0, 100 * dorlatoUtil.HiResFactor, 75 * dorlatoUtil.HiResFactor);
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.menMain = new System.Windows.Forms.MainMenu();
			this.miSelect = new System.Windows.Forms.MenuItem();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.pnlMark = new System.Windows.Forms.Panel();
			this.tLoader = new System.Windows.Forms.Timer();
			this.pnlContent = new System.Windows.Forms.Panel();
			this.scrPanel = new System.Windows.Forms.VScrollBar();
			this.cboCard = new System.Windows.Forms.ComboBox();
			this.barStatus = new System.Windows.Forms.StatusBar();
			// 
			// menMain
			// 
			this.menMain.MenuItems.Add(this.miCancel);
			this.menMain.MenuItems.Add(this.miSelect);
			// 
			// miSelect
			// 
			this.miSelect.Text = "Select";
			this.miSelect.Click += new System.EventHandler(this.miSelect_Click);
			// 
			// miCancel
			// 
			this.miCancel.Text = "Cancel";
			this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
			// 
			// pnlMark
			// 
			this.pnlMark.Size = new System.Drawing.Size(2, 2);
			// 
			// tLoader
			// 
			this.tLoader.Tick += new System.EventHandler(this.tLoader_Tick);
			// 
			// pnlContent
			// 
			this.pnlContent.Location = new System.Drawing.Point(0, 30);
			this.pnlContent.Size = new System.Drawing.Size(200, 200);
			// 
			// scrPanel
			// 
			this.scrPanel.Location = new System.Drawing.Point(216, 72);
			this.scrPanel.Maximum = 91;
			this.scrPanel.ValueChanged += new System.EventHandler(this.scrPanel_ValueChanged);
			// 
			// cboCard
			// 
			this.cboCard.Size = new System.Drawing.Size(240, 21);
			this.cboCard.SelectedValueChanged += new System.EventHandler(this.cboCard_SelectedValueChanged);
			// 
			// barStatus
			// 
			this.barStatus.Location = new System.Drawing.Point(0, 248);
			this.barStatus.Size = new System.Drawing.Size(240, 22);
			// 
			// frmPicSel
			// 
			this.ControlBox = false;
			this.Controls.Add(this.barStatus);
			this.Controls.Add(this.cboCard);
			this.Controls.Add(this.pnlContent);
			this.pnlContent.Controls.Add(this.pnlMark);
			this.Controls.Add(this.scrPanel);
			this.Menu = this.menMain;
			this.Text = "Select Picture";
			this.Resize += new System.EventHandler(this.frmPicSel_Resize);
		}

		/// <summary>
		/// Blocks in ShowDialog while the timer fills the grid, then returns the selected full
		/// path, "Unknown File" if that picture could not be decoded, or "" when nothing was chosen
		/// or the dialog was cancelled.
		/// </summary>
		public string ShowPreview()
		{
			ReadPictures();
			this.ShowDialog();

			if (xSelected!=null)
			{
				return xSelected.sFullname;
			}
			else 
				return "";
		}

		/*******************************************
		* ReadPictures
		* ------------
		* Find pictures on the file system of device
		* Create PictureSelectBox controls and display
		* them on a small bitmap picture.
		*******************************************/
		private void ReadPictures()
		{
			// A new array on every call, so paths from a previous folder do not carry over;
			// FindPictures starts writing at iPictureCount, which therefore must be 0 here.
			sFiles = new string[500];
			FindPictures(gsRootDir, sFiles, ref iPictureCount);
			xPictures = new PictureSelectBox[iPictureCount];
			if (iPictureCount>0)
			{
				// Starting at 900 with a 100 ms interval makes the first tick reach 1000, a
				// multiple of iWait, so the first picture appears at once and each further one ten
				// ticks later.
				iTimer = iWait-100;
				tLoader.Interval = 100;
				// The handler is already attached in InitializeComponent; it is detached first so
				// that it stays attached once and runs once per tick.
				tLoader.Tick -= new EventHandler(tLoader_Tick);
				tLoader.Tick += new EventHandler(tLoader_Tick);
				tLoader.Enabled = true;
			}
		}

		/*******************************************
		* FillCombo
		* ---------
		* Find all storage card folders in root
		* directory (\\)
		*******************************************/
		private void FillCombo()
		{
			// Lists the entries of the device root; only entries carrying both the Directory and
			// Temporary attributes are offered next to My Documents.
			DirectoryInfo dirInfo = new DirectoryInfo(@"\");
			FileAttributes folder = FileAttributes.Directory|FileAttributes.Temporary;
			cboCard.Items.Add("My Documents");
			// gsRootDir is assigned only in cboCard_SelectedValueChanged, which
			// InitializeComponent has already attached to this combo box.
			cboCard.SelectedIndex = 0;
			foreach (FileSystemInfo fsInfo in dirInfo.GetFileSystemInfos())
			{
				if (((fsInfo.Attributes & folder)==folder))
					this.cboCard.Items.Add(fsInfo.Name);
			}
		}

		/*******************************************
		* IsValidPicture
		* --------------
		* Check file for picture matching scaling
		* format and send back
		*******************************************/
		private bool IsValidPicture(FileInfo xFile)
		{
			bool yRetVal=false;
			if (xFile!=null)
			{
				// Only the upper-cased extension is compared, so .jpg and .JPG both match, while
				// .jpeg or a name without an extension never does.
				if (xFile.Extension.ToUpper()==".JPG" && yShowJPG)
					yRetVal = true;
				else if (xFile.Extension.ToUpper()==".PNG" && yShowPNG)
					yRetVal = true;
				else if (xFile.Extension.ToUpper()==".GIF" && yShowGIF)
					yRetVal = true;
				else if (xFile.Extension.ToUpper()==".BMP" && yShowBMP)
					yRetVal = true;
			}
			return yRetVal;
		}

		/*******************************************
		* FindPictures
		* ------------
		* Recursive: Searche all folders and sub-folder
		* for pictures
		*******************************************/
		private void FindPictures(string sDir, string[] xFiles, ref int iPos)
		{
			int iCnt=0;
			DirectoryInfo diR = new DirectoryInfo(sDir);
			DirectoryInfo[] arrDir = diR.GetDirectories();
			FileInfo[] arrFi = diR.GetFiles();

			// Look all directories
			for(int i=0; i<arrDir.Length; i++)
			{
				// Subfolders are searched before this folder's own files, so pictures in deeper
				// folders get lower indexes and appear earlier in the grid.
				FindPictures(sDir + "\\" + arrDir[i].Name, xFiles, ref iPos);
			}

			// Get Pictures
			Cursor.Current = Cursors.WaitCursor;
			for(int i=0; i<arrFi.Length; i++)
			{
				if (((arrFi[i].Attributes) & FileAttributes.Hidden) != FileAttributes.Hidden)
				{
					// Once 500 paths are stored, further files are skipped without notice, though
					// the recursion still walks the rest of the tree.
					if (iPos + iCnt < xFiles.Length)
					{
						// A FileInfo built from the bare name is enough here because
						// IsValidPicture looks only at the extension.
						if (this.IsValidPicture(new FileInfo(arrFi[i].Name)))
						{
							xFiles[iPos+iCnt] = sDir + "\\" + arrFi[i].Name;
							iCnt++;
						}
					}
				}
			}
			Cursor.Current = Cursors.Default;
			// Advances the caller's count so the next sibling folder appends after these entries.
			iPos = iPos + iCnt;
		}

		/*******************************************
		* DrawMark
		* --------
		* Put a frame around the selected picture
		*******************************************/
		private void DrawMark()
		{
			// Mark Frame
			int iOff=2 * dorlatoUtil.HiResFactor;
			// With HiResFactor 1, iOff is 2, so a 100x75 box at (110, 85) gets a mark panel at
			// (108, 83) sized 104x79; bringing the box to the front leaves only a 2-pixel border
			// of pnlMark visible.
			if (xSelected!=null)
			{
				// Mark again
				this.pnlMark.Bounds = new Rectangle(
					xSelected.Left-iOff,
					xSelected.Top-iOff,
					xPicSize.Width + (iOff*2), 
					xPicSize.Height + (iOff*2));
				
				// Frame overwrites every control, but not
				// pnlContent itself
				xSelected.BringToFront();
			}
		}




		//*******************************************
		//* Picture_Click
		//* -------------
		//* Handle clicks on every picture; double clicks
		//* automatically select the picture and close this form
		//*******************************************/
		private void Picture_Click(object sender, System.EventArgs e)
		{
			if (xSelected!=null)
			{
				// A second click on the box already selected confirms it through miSelect_Click,
				// which closes the form; the lines below still run and reselect the same box.
				if (xSelected==sender)
					this.miSelect_Click(this, null);
			}

			// Show info in statusbar
			xSelected = ((PictureSelectBox)sender);
			DrawMark();
			int iH = xSelected.iOrgHeight;
			int iW = xSelected.iOrgWidth;
			this.barStatus.Text = xSelected.sFilename + " (" + iW + "x" + iH + ")";

			// Select would work now...
			this.miSelect.Enabled = true;
		}

		//*******************************************
		//* miCancel_Click
		//* --------------
		//* Cancel the picture selection
		//*******************************************/
		private void miCancel_Click(object sender, System.EventArgs e)
		{
			this.tLoader.Enabled = false;
			this.xSelected = null;
			// With xSelected cleared, ShowPreview returns an empty string.
			this.Close();
		}

		//*******************************************
		//* miSelect_Click
		//* --------------
		//* Closes the form; filename is
		//* provided via own variable xSelected
		//*******************************************/
		private void miSelect_Click(object sender, System.EventArgs e)
		{
			this.tLoader.Enabled = false;
			this.Close();
		}

		/*******************************************
		* tLoader_Tick
		* ------------
		* Loads the next picture into its own
		* PictureSelectBox control and places it
		* in the grid
		*******************************************/
		private void tLoader_Tick(object sender, System.EventArgs e)
		{
			int iW=0, iH=0;
			string sName="";
			string sFname="";
			iTimer = iTimer + tLoader.Interval;
			
			// With Interval 100 and iWait 1000, only every tenth tick passes this check, giving
			// one picture per second after the first.
			if (iTimer % iWait == 0)
			{

				// Load image to array
				if (iPicturePos < sFiles.Length && sFiles[iPicturePos] != null)
				{
					sFname = sFiles[iPicturePos];
					sName  = sFname.Substring(sFname.LastIndexOf(@"\")+1, sFname.Length - sFname.LastIndexOf(@"\")-1);
					this.barStatus.Text = "Loading " + sName + " ...";
					this.barStatus.Refresh();
					Image xImg = LoadPicture(sFiles[iPicturePos], out iW, out iH);
					if (xImg!=null)
					{
						xPictures[iPicturePos] = new PictureSelectBox();
						xPictures[iPicturePos].iNumber = iPicturePos;
						// LoadPicture reports 0x0 when decoding failed; the box then keeps the
						// black placeholder and is named Unknown File, which has no backslash, so
						// the whole text becomes sFilename.
						if (iW==0) sFname = "Unknown File";
						else sFname = sFiles[iPicturePos];
						xPictures[iPicturePos].sFullname = sFname;
						xPictures[iPicturePos].sFilename = sFname.Substring(sFname.LastIndexOf(@"\")+1, sFname.Length - sFname.LastIndexOf(@"\")-1);
						xPictures[iPicturePos].iOrgWidth = iW;
						xPictures[iPicturePos].iOrgHeight = iH;
						xPictures[iPicturePos].Bounds = xPicSize;
						xPictures[iPicturePos].Image = xImg;

						// Layout in 2 cols
						xPictures[iPicturePos].Left = iPicturePos % iColumns * xPicSize.Width + iPicturePos % iColumns * iMargin + iMargin;
						xPictures[iPicturePos].Top  = iPicturePos / iColumns * xPicSize.Height + iPicturePos / iColumns * iMargin + iMargin;

						// Display it
						xPictures[iPicturePos].Parent = this.pnlContent;
						xPictures[iPicturePos].Visible = true;

						xPictures[iPicturePos].Click += new System.EventHandler(Picture_Click);

						// Enable Scrolling
						if ((xPicSize.Height + iMargin) * ((iPicturePos / iColumns)+1) > pnlContent.Height)
						{
							// The bar appears once the rows loaded so far are taller than
							// pnlContent; at index 3 (row 1) Maximum becomes 1*80+5-1 = 84.
							this.scrPanel.Visible = true;
							this.scrPanel.Maximum = (((iPicturePos)/iColumns) * (xPicSize.Height+iMargin))+iMargin-1;
						}
						else
							this.scrPanel.Visible = false;
					}

					// Show it
					iPicturePos++;
					// Repainting and DoEvents let the new thumbnail show and keep the menu
					// responsive between loads.
					this.Invalidate();
					Application.DoEvents();
				}
				else
				{
					this.barStatus.Text = "";
					tLoader.Enabled = false;
				}
			}
		}

		/*******************************************
		* GetDestRect
		* -----------
		* Fits different sized images into a
		* standardsized small PictureBox 
		*******************************************/
		private Rectangle GetDestRect(Rectangle xPicSize, int iRawWidth, int iRawHeight)
		{
			// Both aspect ratios are integers scaled by iZoom, so truncation decides equality; a
			// 100x75 box gives 133, and so does a 640x480 picture, which then fills the whole box.
			int iZoom=100 * dorlatoUtil.HiResFactor;
			int iSourceRel = xPicSize.Width * iZoom / xPicSize.Height;
			int iRawRel = iRawWidth * iZoom / iRawHeight;
			int iLeft=0;
			int iTop=0;

			// Aspect ratio are identical for source and dest
			// Use complete rect
			if (iSourceRel==iRawRel)
			{
				return xPicSize;
			}

			// Source is more wide => leave some space on left border
			else if (iSourceRel>iRawRel)
			{
				// The picture fills the full height, so its width is the height times its ratio,
				// for landscape and portrait sources alike.
				iLeft = xPicSize.Height * iRawRel / iZoom;
				// For a 480x640 picture iRawRel is 75, so the width is 75*75/100 = 56, centred
				// from x = 22.
				int iStart = (xPicSize.Width - iLeft)/2;
				return new Rectangle(iStart, 0, iLeft, xPicSize.Height);
			}

			// Source is more high => leave some space on top
			else
			{
				// For an 800x400 picture iRawRel is 200, so the height is 100*100/200 = 50,
				// centred from y = 12.
				if (iRawRel>iZoom)
					iTop = xPicSize.Width * iZoom / iRawRel;
				else
					iTop = xPicSize.Height * iRawRel / iZoom;
				int iStart = (xPicSize.Height - iTop)/2;
				return new Rectangle(0, iStart, xPicSize.Width, iTop);
			}
		}

		/*******************************************
		* LoadPicture
		* -----------
		* Load picture stream into Bitmap
		*******************************************/
		private Image LoadPicture(string sFile, out int iWidth, out int iHeight)
		{
			System.Drawing.Imaging.ImageAttributes imgattr = new System.Drawing.Imaging.ImageAttributes();
			SolidBrush brBlack = new SolidBrush(Color.Black);
			SolidBrush brWhite = new SolidBrush(Color.White);

			// Each call creates a new bitmap, painted black as a placeholder; this bitmap is what
			// the caller receives and puts into its PictureSelectBox.
			xHelp = new System.Drawing.Bitmap(xPicSize.Width, xPicSize.Height);
			Graphics gr = Graphics.FromImage(xHelp);
			gr.FillRectangle(brBlack, xPicSize);

			iWidth=iHeight=0;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Any failure to open or decode the file lands in the catch, which returns the
				// black bitmap and reports 0x0.
				xRawImage = new Bitmap(File.OpenRead(sFile));
				Cursor.Current = Cursors.Default;
				if (this.xRawImage!=null)
				{
					iWidth=this.xRawImage.Width;
					iHeight=this.xRawImage.Height;

					// The white background fills the bars left beside a centred picture whose
					// aspect ratio differs from the box.
					gr.FillRectangle(brWhite, xPicSize);
					Rectangle xDestRect = GetDestRect(xPicSize, xRawImage.Width, xRawImage.Height); 
					gr.DrawImage(xRawImage, xDestRect, 0, 0, xRawImage.Width, xRawImage.Height, GraphicsUnit.Pixel, imgattr);
					gr.Dispose();

					xRawImage.Dispose();
					xRawImage = null;
					return xHelp;
				}
				else return null;
			}
			catch
			{
				iWidth=iHeight=0;
				gr.Dispose();
				return xHelp;
			}
			finally
			{
				brBlack.Dispose();
				brWhite.Dispose();
				imgattr.Dispose();
			}
		}

		private void scrPanel_ValueChanged(object sender, System.EventArgs e)
		{
			int iNum = 0;
			int iScroll = this.scrPanel.Value;
			int iBoxHeight = this.xPicSize.Height;
			// pnlMark is lifted out of pnlContent during the loop because the loop casts every
			// child to PictureSelectBox, which the mark panel is not; it is put back and realigned
			// afterwards.
			this.pnlMark.Parent = this;

			// Scroll Pictures
			for (int i=0; i<this.pnlContent.Controls.Count; i++)
			{
				iNum = ((PictureSelectBox)this.pnlContent.Controls[i]).iNumber;
				// Same row formula as in tLoader_Tick, shifted up by the scroll value.
				this.pnlContent.Controls[i].Top = (iNum / iColumns) * iBoxHeight + (iNum / iColumns) * iMargin + iMargin - iScroll;
			}
			this.pnlMark.Parent = this.pnlContent;
			this.DrawMark();
		}

		private void frmPicSel_Resize(object sender, System.EventArgs e)
		{
			this.cboCard.Width = this.Width;

			// The content panel fills the space between the combo box and the status bar and
			// leaves room on the right for the scroll bar, which is placed directly beside it.
			this.pnlContent.Bounds = new Rectangle(
				0,
				this.cboCard.Height,
				this.Width - this.scrPanel.Width, 
				this.ClientSize.Height - this.cboCard.Height - this.barStatus.Height);
			
			this.scrPanel.Location = new System.Drawing.Point(this.pnlContent.Width, this.pnlContent.Top);
			this.scrPanel.Size = new System.Drawing.Size(this.scrPanel.Width, this.pnlContent.Height);
			this.barStatus.Width = this.Width;
		}

		private void cboCard_SelectedValueChanged(object sender, System.EventArgs e)
		{
			// For the first entry this gives "\My Documents"; every other entry gives a root
			// folder name after the backslash.
			this.gsRootDir = @"\" + cboCard.Text;
			// Before the first ShowPreview xPictures is null, so only the root is stored;
			// afterwards, switching folders discards all boxes and resets the counters, selection,
			// mark, scroll bar and Select item, then scans the new folder.
			if (this.xPictures!=null)
			{
				for (int i=0; i<this.xPictures.Length; i++)
					if (xPictures[i]!=null)
					{
						xPictures[i].Visible=false;
						xPictures[i].Dispose();
					}

				this.xPictures = null;
				this.xSelected = null;
				this.iPictureCount=0;
				this.iPicturePos=0;
				this.pnlMark.Bounds = new System.Drawing.Rectangle(0,0,1,1);

				this.scrPanel.Visible = false;
				this.scrPanel.Value = 0;
				this.barStatus.Text = "";

				this.miSelect.Enabled = false;

				GC.Collect();
				ReadPictures();
			}
		}
	}

	#region PictureSelectBox
	/// <summary>
	/// PictureBox holding what the dialog needs for each thumbnail: the full path or Unknown File,
	/// the name after the last backslash, the original pixel size (0 when decoding failed), and
	/// iNumber, the index in sFiles that fixes its grid cell for layout and scrolling.
	/// </summary>
	internal class PictureSelectBox : PictureBox
	{
		public string sFullname="";
		public string sFilename="";
		public int iOrgWidth=0;
		public int iOrgHeight=0;
		public int iNumber=0;
	}
	#endregion

}

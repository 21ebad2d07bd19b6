/*
 * Provides a password panel with three entry modes: clicking points on a picture ("Viskey" mode),
 * typing text (alpha mode), or tapping an on-screen number pad (PIN mode). Picture clicks go to
 * vkBaseInstance, which builds the password from them. Process moves the panel through its states:
 * define, then verify, then login. A typical sequence is: construct the panel, load settings with
 * LoadVKDataFile or pick a picture with LoadPictureFromFile, let InitPanel lay out the controls,
 * take user input, call Process, and finally call SaveVkDataToFile. xVKInfo holds the shared
 * settings; it is copied into vkBaseInstance and written to and read from a binary settings file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography;
using visCrypt;

namespace dorlato
{
    public class vkPanel : Panel
    {
        #region defines

        /// <summary>
        /// Interval in milliseconds of the click-hint timer. vkTimer_Tick also sleeps for this long
        /// before it hides the hint.
        /// </summary>
        private const int iDelay = 200;
        public delegate void PwdStringEventHandler(object sender, string strPwd);
        public delegate void FastLoginEventHandler(object sender);
        public delegate void PinPadEnterEventHandler(object sender);
        /// <summary>
        /// Raised with the current text whenever any of the three text boxes changes, and with
        /// vkBaseInstance.Password after every accepted picture click.
        /// </summary>
        public event PwdStringEventHandler OnPwdChanged = null; // EN103525
        /// <summary>
        /// Raised from picVisDoor_MouseUp when fast login is switched on and the password clicked
        /// so far already passes PasswordOK.
        /// </summary>
        public event FastLoginEventHandler OnFastLogin = null;
        /// <summary>
        /// Raised when Enter is pressed, by key or on the pad, while the login box or the verify
        /// box has focus.
        /// </summary>
        public event PinPadEnterEventHandler OnPinPadEnter = null;
        #endregion


        #region locals
        /// <summary>
        /// Only Process changes this flag. It is set to true after define and verify agree, and
        /// cleared at the start of each define attempt.
        /// </summary>
        private bool gbDefinitionOK = false;
        /// <summary>
        /// Only the three-argument constructor sets this, after the two-argument constructor has
        /// already built every control.
        /// </summary>
        private bool bIsVGA = false;
        private PictureBox picVisDoor;
        /// <summary>
        /// Byte length of the stored picture file, with 0 meaning no picture. It is written to the
        /// settings file as an Int64 and decides whether picture bytes follow.
        /// </summary>
        private long lVisDoorSize = 0;
        /// <summary>
        /// Largest picture file accepted by LoadPictureFromFile, in bytes (100 KiB).
        /// </summary>
        private const int MaxImageSize = 102400;
        private PictureboxEX picClickHint;

        /// <summary>
        /// Clean copy of the click-point bitmap. It is painted over the hint before each new count
        /// is drawn, so the previous number is erased.
        /// </summary>
        private Image imgClickBase = null;
        /// <summary>
        /// Drawing surface on picClickHint.Image. InitPanel creates it only when a picture is
        /// loaded, and ShowClickHint depends on it.
        /// </summary>
        private Graphics gfxClickHint = null;

        private vkBase vkBaseInstance;

        private string gsConfFilename = "";
        private string gsSoundFilename = "";

        /// <summary>
        /// The picture file's original bytes, kept unchanged so that SaveVkDataToFile can write
        /// them and RestoreVisDoorFromStream can rebuild the image from them.
        /// </summary>
        private byte[] abVisDoorStream;
        /// <summary>
        /// Settings record copied into vkBaseInstance through AssignVisKeyInfo. It holds cell size,
        /// flags, identifier, both password byte arrays and the two offset tables.
        /// </summary>
        private vkBase.tVisKeyInfo xVKInfo;

        private System.Windows.Forms.Timer vkTimer;
        private System.Windows.Forms.HScrollBar vkHScrollBar;
        private System.Windows.Forms.VScrollBar vkVScrollBar;
        private Panel pnlPicture;
        private TextBox txtDefine;
        private TextBox txtVerify;
        private TextBox txtLogin;
        private Label lblLogin;
        private Label lblDefine;
        private Label lblVerify;
        
        private ButtonEx btnOne;
        private ButtonEx btnTwo;
        private ButtonEx btnThree;
        private ButtonEx btnFour;
        private ButtonEx btnFive;
        private ButtonEx btnSix;
        private ButtonEx btnSeven;
        private ButtonEx btnEight;
        private ButtonEx btnNine;
        private ButtonEx btnZero;
        private ButtonEx btnClear;
        private ButtonEx btnEnter;

        /// <summary>
        /// Used only by MakeNewIdentifier. Its seed is the current tick count cast to int.
        /// </summary>
        private Random RandGen;

        #endregion
        #region constructors
        /// <summary>
        /// The order matters here. InitComponents must run first because it creates vkBaseInstance
        /// and sizes xVKInfo.abCryptPassword, which MakeNewCryptPassword needs. RandGen must exist
        /// before MakeNewIdentifier. A new panel therefore begins with a random crypt password and
        /// identifier, and LoadVkDataFromFile replaces both.
        /// </summary>
        public vkPanel(string sConfFilename, string sSoundFilename)
            : base()
        {
            gsConfFilename = sConfFilename;
            gsSoundFilename = sSoundFilename;

            this.InitComponents();
            this.RandGen = new System.Random((int)DateTime.Now.Ticks);
            MakeNewCryptPassword();
            MakeNewIdentifier();
            dorlatoLocalization.LocalizeObject(this);
            // The focus and Enter-key handlers are attached only after localization, once every
            // control exists.
            this.txtLogin.GotFocus += new EventHandler(this.txtLoginDefine_GotFocus);
            this.txtDefine.GotFocus += new EventHandler(this.txtLoginDefine_GotFocus);
            this.txtLogin.KeyUp += new KeyEventHandler(this.txtLogin_KeyUp);
            this.txtDefine.KeyUp += new KeyEventHandler(this.txtDefineVerify_KeyUp);
            this.txtVerify.KeyUp += new KeyEventHandler(this.txtDefineVerify_KeyUp);
        }

        public vkPanel(bool bDisplayVGA, string sConfFilename, string sSoundFilename)
            : this(sConfFilename, sSoundFilename)
        {
            this.bIsVGA = bDisplayVGA;
        }

        /// <summary>
        /// Shared by the login and define boxes. In alpha mode it sets dorlatoUtil.SIPEnabled; in
        /// Viskey and PIN modes it changes nothing.
        /// </summary>
        private void txtLoginDefine_GotFocus(object sender, EventArgs e)
        {
            if (PWDMode == vkBase.tPWDMode.pmAlpha)
            {
                dorlatoUtil.SIPEnabled = true; // EN100690
            }
        }

        /// <summary>
        /// Enter in the login box only raises OnPinPadEnter and does nothing else.
        /// </summary>
        private void txtLogin_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.KeyValue == (int)Keys.Enter) && (OnPinPadEnter != null))
            {
                OnPinPadEnter(this);
            }
        }

        /// <summary>
        /// Shared by the define and verify boxes. The handler checks which box has focus and
        /// ignores sender, so Enter in the define box moves focus to verify, and Enter anywhere
        /// else raises OnPinPadEnter.
        /// </summary>
        private void txtDefineVerify_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Enter)
            {
                if (this.txtDefine.Focused)
                {
                    this.txtVerify.Focus();
                }
                else
                {
                    if (OnPinPadEnter != null)
                    {
                        OnPinPadEnter(this);
                    }
                }
            }
        }
        #endregion
        #region Identifier
        /// <summary>
        /// Builds a 32-bit identifier from four random bytes, each between 0 and 254. The first
        /// byte fills the low 8 bits and each later one is shifted 8 bits higher. For example, the
        /// draws 1, 2, 3 and 4 give 0x04030201.
        /// </summary>
        private void MakeNewIdentifier()
        {
            int i;


            xVKInfo.nIdentifier = 0;
            for (i = 0; i < 4; i++)
            {
                xVKInfo.nIdentifier = xVKInfo.nIdentifier + (((RandGen.Next(123456789) % 255)) << (i * 8));
            }

        }

        #endregion
        #region CryptPassword
        /// <summary>
        /// Fills abCryptPassword with bytes from the cryptographic generator and maps each one into
        /// 0x20 to 0x7A (32 to 122). For example, a raw 200 becomes 0x20 + 200 % 91 = 50, the
        /// character '2'. Every byte stays printable, so the later ASCII string conversions keep
        /// them unchanged.
        /// </summary>
        private void MakeNewCryptPassword()
        {
            int i;
            byte[] abRandom = new byte[xVKInfo.abCryptPassword.Length];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(abRandom);

            for (i = 0; i < xVKInfo.abCryptPassword.Length; i++)
            {
                xVKInfo.abCryptPassword[i] = (byte)(0x20 + (abRandom[i] % 91));
            }
        }
        #endregion


        #region properties
        public string DefinePassword
        {
            get
            {
                return (this.txtDefine.Text);
            }
        }
        public string LoginPassword
        {
            get
            {
                return (this.txtLogin.Text);
            }
        }
        /// <summary>
        /// The getter reports login mode until vkBaseInstance exists. The setter needs the
        /// instance, which InitComponents always creates during construction.
        /// </summary>
        public vkBase.tVKMode vkMode
        {
            get
            {
                if (vkBaseInstance != null)
                {
                    return (vkBaseInstance.Mode);
                }
                return (vkBase.tVKMode.vkmLogin);
            }
            set
            {
                vkBaseInstance.Mode = value;
            }
        }

        /// <summary>
        /// The getter falls back to Viskey mode when vkBaseInstance is missing. The setter writes
        /// straight into vkBaseInstance.
        /// </summary>
        public vkBase.tPWDMode PWDMode
        {
            get
            {
                if (vkBaseInstance != null)
                {
                    return (vkBaseInstance.PWDMode);
                }
                return (vkBase.tPWDMode.pmViskey);
            }

            set
            {
                vkBaseInstance.PWDMode = value;
            }
        }
        public string VkDataFilenamePath
        {
            get
            {
                return (gsConfFilename);
            }
        }
        public bool bDefinitionOK
        {
            get
            {
                return gbDefinitionOK;
            }
        }
        /// <summary>
        /// Narrows the long field to Int32. Pictures loaded through LoadPictureFromFile stay under
        /// MaxImageSize, so they fit.
        /// </summary>
        public Int32 iVisDoorSize
        {
            get
            {
                return ((Int32)lVisDoorSize);
            }
        }
        public byte[] VisDoorStream
        {
            get
            {
                return (abVisDoorStream);
            }
        }

        #endregion

        /// <summary>
        /// Only the click-hint Graphics is disposed here. base.Dispose handles the child controls.
        /// </summary>
        protected override void	Dispose(bool disposing) 
		{
            if (gfxClickHint != null)
            {
                gfxClickHint.Dispose();
            }

			base.Dispose(disposing);
		}

        #region buttons
        /*******************************************************
		 * 1 2 3
		 * 4 5 6
		 * 7 8 9
		 * 0 C E
		 * ***/
        private void InitButtons()
        {
            // Sizes are multiplied by HiResFactor, so with a factor of 2 each key is 64 pixels
            // square with 4-pixel gaps.
            int nFactor = dorlatoUtil.HiResFactor;
            int yTop = this.Height / 20;
            int width = 32 * nFactor;
            int height = 32 * nFactor;
            int xSpace = 2 * nFactor;
            int ySpace = 2 * nFactor;
            System.Drawing.Color backcol = new Button().BackColor;
            int lowX;
            int highY;
            // Centres a four-column block: the three digit columns plus the Enter column. For
            // example, with a factor of 1 and a panel 240 wide, lowX = 120 - 34 * 2 = 52.
            lowX = this.Width / 2 - (width + xSpace) * 2;
            // Places the first row below the text box area. For example, if Height is 320, yTop is
            // 16 and highY is 16 + 40 + 2 = 58.
            highY = yTop + ((32 + 8) * nFactor + ySpace);
            btnOne = new ButtonEx(new Rectangle(lowX, highY, width, height),
                                                backcol,
                                                "button_pad_1.png", "1");
            btnOne.Click += new EventHandler(this.NumberPad_Click);
            btnOne.Parent = this;

            btnTwo = new ButtonEx(new Rectangle(lowX + width + xSpace, highY, width, height),
                                                backcol,
                                                "button_pad_2.png", "2");
            btnTwo.Click += new EventHandler(this.NumberPad_Click);
            btnTwo.Parent = this;

            btnThree = new ButtonEx(new Rectangle(lowX + width * 2 + xSpace*2, highY, width, height),
                                                backcol,
                                                "button_pad_3.png", "3");
            btnThree.Click += new EventHandler(this.NumberPad_Click);
            btnThree.Parent = this;

            btnFour = new ButtonEx(new Rectangle(lowX, highY + ySpace + height, width, height),
                                                backcol,
                                                "button_pad_4.png", "4");
            btnFour.Click += new EventHandler(this.NumberPad_Click);
            btnFour.Parent = this;

            btnFive = new ButtonEx(new Rectangle(lowX + width + xSpace, highY + ySpace + height, width, height),
                                                backcol,
                                                "button_pad_5.png", "5");
            btnFive.Click += new EventHandler(this.NumberPad_Click);
            btnFive.Parent = this;

            btnSix = new ButtonEx(new Rectangle(lowX + width * 2 + xSpace * 2, highY + ySpace + height, width, height),
                                                backcol,
                                                "button_pad_6.png", "6");
            btnSix.Click += new EventHandler(this.NumberPad_Click);
            btnSix.Parent = this;

            btnSeven = new ButtonEx(new Rectangle(lowX, highY + ySpace*2 + height*2, width, height),
                                                backcol,
                                                "button_pad_7.png", "7");
            btnSeven.Click += new EventHandler(this.NumberPad_Click);
            btnSeven.Parent = this;

            btnEight = new ButtonEx(new Rectangle(lowX + width + xSpace, highY + ySpace*2 + height*2, width, height),
                                                backcol,
                                                "button_pad_8.png", "8");
            btnEight.Click += new EventHandler(this.NumberPad_Click);
            btnEight.Parent = this;

            btnNine = new ButtonEx(new Rectangle(lowX + width * 2 + xSpace * 2, highY + ySpace * 2 + height * 2, width, height),
                                                backcol,
                                                "button_pad_9.png", "9");
            btnNine.Click += new EventHandler(this.NumberPad_Click);
            btnNine.Parent = this;

            // The zero key spans two columns, and so does Clear to its right, to complete the
            // fourth row.
            btnZero = new ButtonEx(new Rectangle(lowX , highY + ySpace * 3 + height * 3, width * 2 + xSpace, height),
                                                backcol,
                                                "button_pad_0.png", "0");
            btnZero.Click += new EventHandler(this.NumberPad_Click);
            btnZero.Parent = this;

            btnClear = new ButtonEx(new Rectangle(lowX + width * 2 + xSpace * 2, highY + ySpace * 3 + height * 3, width * 2 + xSpace, height),
                                                backcol,
                                                "button_pad_c.png", "C");
            btnClear.Click += new EventHandler(this.NumberPad_Click);
            btnClear.Parent = this;



            // Enter sits in a fourth column beside the first three rows, spanning their height and
            // the two gaps between them.
            btnEnter = new ButtonEx(new Rectangle(lowX + width * 3 + xSpace * 3, highY, width, height*3 + ySpace*2),
                                                backcol,
                                                "button_pad_e.png", "E");
            btnEnter.Click += new EventHandler(this.NumberPad_Click);
            btnEnter.Parent = this;

        }


        /// <summary>
        /// Every pad key shares this handler, which tells keys apart by their Text. The target box
        /// is the focused one among login and verify, with the define box as the fallback when
        /// neither has focus.
        /// </summary>
        private void NumberPad_Click(object sender, EventArgs e)
        {
            string buttonString = ((ButtonEx)sender).Text; //input value
            TextBox activeTextBox;
            if (this.txtLogin.Focused)
            {
                activeTextBox = this.txtLogin;
            }
            else
            {
                if (this.txtVerify.Focused)
                {
                    activeTextBox = this.txtVerify;
                }
                else
                {
                    activeTextBox = this.txtDefine;
                }
            }

            // Digits are appended. "C" deletes the last character, and does nothing when the box
            // is already empty. "E" changes no text.
            if (buttonString != "C" && buttonString != "E")
            {
                activeTextBox.Text = activeTextBox.Text + buttonString;
            }
            else
            {
                //clear funktion
                if (buttonString == "C" & activeTextBox.Text.Length > 0)
                {
                    activeTextBox.Text = activeTextBox.Text.Substring(0, activeTextBox.Text.Length - 1);
                }
            }
            // Moves the caret to the end so that the next digit continues from there.
            activeTextBox.Select(activeTextBox.Text.Length, 0);
            //special behaviour for enter key
            // EN100527 start
            if (this.txtLogin.Focused)
            {
                if (buttonString == "E")
                {
                    if (OnPinPadEnter != null)
                    {
                        OnPinPadEnter(this);
                    }
                }
            }
            else if (this.txtDefine.Focused)
            {
                if (buttonString == "E")
                {
                    this.txtVerify.Focus();
                }
            }
            else if (this.txtVerify.Focused)
            {
                if (buttonString == "E")
                {
                    if (OnPinPadEnter != null)
                    {
                        OnPinPadEnter(this);
                    }
                }
            }
            // EN100527 end
        }
        #endregion
        /// <summary>
        /// Creates the controls once, at construction. picVisDoor and picClickHint both go inside
        /// pnlPicture, so moving the picture for scrolling keeps the hint in the same coordinate
        /// space. The timer is created but left disabled.
        /// </summary>
        private void InitComponents()
        {
            vkBaseInstance = new vkBase();


            vkTimer = new System.Windows.Forms.Timer();
            vkTimer.Interval = iDelay;
            vkTimer.Tick += new EventHandler(this.vkTimer_Tick);

            pnlPicture = new Panel();
            pnlPicture.Parent = this;

            picVisDoor = new PictureBox();
            picVisDoor.Parent = pnlPicture;
            picVisDoor.MouseDown += new MouseEventHandler(this.picVisDoor_MouseDown);
            picVisDoor.MouseUp += new MouseEventHandler(this.picVisDoor_MouseUp);

            picClickHint = new visCrypt.PictureboxEX();
            picClickHint.Parent = pnlPicture;
            picClickHint.Visible = false;

            vkVScrollBar = new VScrollBar();
            vkVScrollBar.Parent = this;
            vkVScrollBar.Visible = false;
            vkVScrollBar.ValueChanged += new EventHandler(this.vkVScrollBar_ValueChanged);

            vkHScrollBar = new HScrollBar();
            vkHScrollBar.Parent = this;
            vkHScrollBar.Visible = false;
            vkHScrollBar.ValueChanged += new EventHandler(this.vkHScrollBar_ValueChanged);

            txtDefine = new TextBox();
            txtDefine.Parent = this;
            txtDefine.PasswordChar = '*';

            txtVerify = new TextBox();
            txtVerify.Parent = this;
            txtVerify.PasswordChar = '*';

            txtLogin = new TextBox();
            txtLogin.Parent = this;
            txtLogin.PasswordChar = '*';

            lblLogin = new Label();
            lblLogin.Parent = this;

            lblDefine = new Label();
            lblDefine.Parent = this;

            lblVerify = new Label();
            lblVerify.Parent = this;

            // On square or portrait screens at factor 1, the define and verify labels get a
            // smaller font so that the two columns fit.
            if (dorlatoUtil.ScreenModeSquare || dorlatoUtil.ScreenModePortrait)
            {
                if (dorlatoUtil.HiResFactor == 1)
                {
                    Font fnt = new Font("Tahoma", 8, FontStyle.Regular);
                    lblVerify.Font = fnt;
                    lblDefine.Font = fnt;
                }
            }

            this.txtLogin.TextChanged += new EventHandler(this.txtLogin_TextChanged);
            this.txtDefine.TextChanged += new EventHandler(this.txtDefine_TextChanged);
            this.txtVerify.TextChanged += new EventHandler(this.txtVerify_TextChanged);

            // Default settings for a panel that has not loaded a file yet. The password arrays are
            // sized to vkBase.MaxAlphaPwdLen and the offset tables to MaxOffsetLen; PasswordOK,
            // GetCryptPassword and LoadVkDataFromFile all rely on these sizes.
            this.xVKInfo.nCellSize = 30;
            this.xVKInfo.nVersion = 100;
            this.xVKInfo.yClickHint = 0;
            this.xVKInfo.yFastLogin = 0;
            this.xVKInfo.abPassword = new byte[vkBaseInstance.MaxAlphaPwdLen];
            this.xVKInfo.abCryptPassword = new byte[vkBaseInstance.MaxAlphaPwdLen];
            this.xVKInfo.xAlphaOffset = new vkBase.TvkPoint[vkBaseInstance.MaxOffsetLen];
            this.xVKInfo.xOffset = new vkBase.TvkPoint[vkBaseInstance.MaxOffsetLen];
            // The defaults go to vkBaseInstance in define mode, and Reset clears any clicks.
            vkBaseInstance.AssignVisKeyInfo(xVKInfo, vkBase.tVKMode.vkmDefine);
            vkBaseInstance.Reset();

        }

        public void ResetVkBase()
        {
            vkBaseInstance.Reset();
        }

        /// <summary>
        /// Decrypts a copy of the stored password using the padded candidate as the key, then
        /// compares the result with that padded candidate. SaveVkDataToFile stores the padded
        /// password encrypted under itself, so a candidate passes when decrypting with it gives
        /// back the same text. Trailing spaces are ignored because of the padding.
        /// </summary>
        public bool PasswordOK(string sPassword)
        {
            string testPassword;
            string sPassword2 = "";
            byte[] abStoredPW = new byte[xVKInfo.abPassword.Length];
            xVKInfo.abPassword.CopyTo(abStoredPW, 0);
            testPassword = MakePasswordString(sPassword);
            FileCryptor.Decrypt(abStoredPW, 1, System.Text.Encoding.ASCII.GetBytes(testPassword));
            sPassword2 = System.Text.Encoding.ASCII.GetString(abStoredPW, 0, abStoredPW.Length);

            return (testPassword == sPassword2);
        }

        /// <summary>
        /// Decrypts a copy of abCryptPassword using the padded password as the key and returns the
        /// result as an ASCII string. The stored array itself is never changed.
        /// </summary>
        public string GetCryptPassword(string sPassword)
        {
            byte[] abCP = new byte[xVKInfo.abCryptPassword.Length];
            string password;
            password = MakePasswordString(sPassword);
            xVKInfo.abCryptPassword.CopyTo(abCP, 0);
            FileCryptor.Decrypt(abCP, 1, System.Text.Encoding.ASCII.GetBytes(password));
            return System.Text.Encoding.ASCII.GetString(abCP, 0, abCP.Length);
        }

        public Int32 GetCryptIdentifier()
        {
            return xVKInfo.nIdentifier;
        }

        /// <summary>
        /// Loads the file, rebuilds the picture from the loaded bytes, switches to login mode,
        /// gives the new settings to vkBaseInstance, clears earlier clicks and then lays out the
        /// panel. Each step uses state left by the step before it.
        /// </summary>
        public void LoadVKDataFile()
        {
            LoadVkDataFromFile(this.VkDataFilenamePath);
            RestoreVisDoorFromStream();
            vkMode = vkBase.tVKMode.vkmLogin;
            vkBaseInstance.AssignVisKeyInfo(xVKInfo, vkBase.tVKMode.vkmLogin);
            ResetVkBase();
            InitPanel();
        }

        /// <summary>
        /// Trims trailing whitespace, then pads with spaces and truncates to exactly
        /// MaxAlphaPwdLen. For example, with a length of 8, "abc  " becomes "abc" followed by five
        /// spaces, and "abcdefghij" becomes "abcdefgh". This fixed length keeps keys and stored
        /// bytes the same size.
        /// </summary>
        public string MakePasswordString(string sPWD)
        {
            string sBuffer = "";

            sBuffer = sPWD.TrimEnd();
            sBuffer = sBuffer.PadRight(vkBaseInstance.MaxAlphaPwdLen, ' ').Substring(0, vkBaseInstance.MaxAlphaPwdLen);
            return sBuffer;
        }

        public vkBase.tVisKeyInfo GetVisKeyInfo()
        {
            return xVKInfo;
        }

        /// <summary>
        /// Replaces the whole settings record and gives it to vkBaseInstance in define mode.
        /// </summary>
        public void SetVisKeyInfo(vkBase.tVisKeyInfo VkInfo)
        {
            xVKInfo = VkInfo;
            vkBaseInstance.AssignVisKeyInfo(xVKInfo, vkBase.tVKMode.vkmDefine);
        }

        /// <summary>
        /// Writes the settings to sFilename plus ".tmp" and then swaps that file in, so the target
        /// is replaced only once the write has finished. The record is stored in this order: cell
        /// size, hint, sound and fast-login flags, identifier, version, password mode, encrypted
        /// password, encrypted crypt password, alpha offsets, offsets, picture length and picture
        /// bytes.
        /// </summary>
        public void SaveVkDataToFile(string sFilename)
        {
            BinaryWriter bwr;
            string sPW = "";
            string sCryptPW = "";


            string sBackupFilename = sFilename + ".tmp";
            FileInfo fi;

            sPW = MakePasswordString(DefinePassword);
            // With no login password typed, the current crypt password bytes are kept as they are,
            // for example the random ones made at construction. Otherwise they are decrypted with
            // the login password so that they can be re-encrypted under the new defined password.
            if (LoginPassword == "")
            {
                sCryptPW = System.Text.Encoding.ASCII.GetString(xVKInfo.abCryptPassword, 0, xVKInfo.abCryptPassword.Length);
            }
            else
            {
                sCryptPW = GetCryptPassword(LoginPassword);
            }

            bwr = new BinaryWriter(File.OpenWrite(sBackupFilename));
            try
            {
                // vkBaseInstance.GetOffsets runs before the offset tables are written.
                this.vkBaseInstance.GetOffsets(xVKInfo);

                bwr.Write(xVKInfo.nCellSize);
                bwr.Write(xVKInfo.yClickHint);
                bwr.Write(xVKInfo.yClickSound);
                bwr.Write(xVKInfo.yFastLogin);
                bwr.Write(xVKInfo.nIdentifier);
                bwr.Write(xVKInfo.nVersion);
                bwr.Write((Int32)PWDMode);

                // Stores the padded defined password encrypted with itself as the key; PasswordOK
                // depends on this when it checks a candidate. xVKInfo is changed in memory as
                // well, so checks after saving see the new value.
                xVKInfo.abPassword = System.Text.Encoding.ASCII.GetBytes(sPW);
                FileCryptor.Encrypt(xVKInfo.abPassword, 1, System.Text.Encoding.ASCII.GetBytes(sPW));
                bwr.Write(xVKInfo.abPassword);

                // The crypt password is encrypted with the same padded defined password as the
                // key, and GetCryptPassword later reverses this with the login password.
                xVKInfo.abCryptPassword = System.Text.Encoding.ASCII.GetBytes(sCryptPW);
                FileCryptor.Encrypt(xVKInfo.abCryptPassword, 1, System.Text.Encoding.ASCII.GetBytes(sPW));
                bwr.Write(xVKInfo.abCryptPassword);

                for (int i = 0; i < this.vkBaseInstance.MaxOffsetLen; i++)
                {
                    bwr.Write(xVKInfo.xAlphaOffset[i].X);
                    bwr.Write(xVKInfo.xAlphaOffset[i].Y);
                }

                for (int i = 0; i < this.vkBaseInstance.MaxOffsetLen; i++)
                {
                    bwr.Write(xVKInfo.xOffset[i].X);
                    bwr.Write(xVKInfo.xOffset[i].Y);
                }
                // Only Viskey mode keeps a picture. In other modes the length is set to 0 in
                // memory too, so no picture bytes follow.
                if (this.PWDMode != vkBase.tPWDMode.pmViskey)
                {
                    this.lVisDoorSize = 0;
                }
                bwr.Write(this.lVisDoorSize);

                if (this.lVisDoorSize > 0)
                {
                    bwr.Write(abVisDoorStream);
                }
            }
            finally
            {
                bwr.Flush();
                bwr.Close();
            }

            // Any earlier settings file is made writable before it is deleted, because every
            // successful save leaves the file read-only.
            if (File.Exists(sBackupFilename))
            {
                if (File.Exists(sFilename))
                {
                    fi = new FileInfo(sFilename);
                    fi.Attributes = System.IO.FileAttributes.Normal;
                    fi.Refresh();
                    File.Delete(sFilename);
                }
                File.Move(sBackupFilename, sFilename);
                // After saving, the new password becomes the login text and the define and verify
                // boxes are cleared.
                this.txtLogin.Text = this.txtDefine.Text;
                this.txtDefine.Text = "";
                this.txtVerify.Text = "";
                fi = new FileInfo(sFilename);
                fi.Attributes = System.IO.FileAttributes.ReadOnly;
                fi.Refresh();
                string s = dorlatoLocalization.Get(this, "BackupSettingsFile");
                dorlatoUtil.MsgBox(string.Format(s, sFilename));
            }
            else
            {
                dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "SettingsFileNotSaved"));
            }
        }

        /// <summary>
        /// Reads fields in the order SaveVkDataToFile writes them. The two password arrays are read
        /// at the lengths of the arrays already present, so they must have been sized beforehand,
        /// as InitComponents does.
        /// </summary>
        public void LoadVkDataFromFile(string sFilename)
        {
            BinaryReader brd;

            brd = new BinaryReader(File.OpenRead(sFilename));
            // The offset tables are replaced before the empty-file check, so an empty file leaves
            // them all zero and changes no other field.
            xVKInfo.xAlphaOffset = new vkBase.TvkPoint[vkBaseInstance.MaxOffsetLen];
            xVKInfo.xOffset = new vkBase.TvkPoint[vkBaseInstance.MaxOffsetLen];

            // A file with nothing to read shows the corrupt-file message and returns without
            // reading anything further.
            if (brd.PeekChar() == -1)
            {
                brd.Close();
                dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "SettingsFileCorrupt"));
                return;
            }


            try
            {
                xVKInfo.nCellSize = brd.ReadInt16();
                xVKInfo.yClickHint = brd.ReadByte();
                xVKInfo.yClickSound = brd.ReadByte();
                xVKInfo.yFastLogin = brd.ReadByte();
                xVKInfo.nIdentifier = brd.ReadInt32();
                xVKInfo.nVersion = brd.ReadInt32();
                PWDMode = (vkBase.tPWDMode)brd.ReadInt32();
                xVKInfo.abPassword = brd.ReadBytes(xVKInfo.abPassword.Length);
                xVKInfo.abCryptPassword = brd.ReadBytes(xVKInfo.abCryptPassword.Length);
                for (int i = 0; i < this.vkBaseInstance.MaxOffsetLen; i++)
                {
                    xVKInfo.xAlphaOffset[i].X = brd.ReadInt32();
                    xVKInfo.xAlphaOffset[i].Y = brd.ReadInt32();
                }
                for (int i = 0; i < this.vkBaseInstance.MaxOffsetLen; i++)
                {
                    xVKInfo.xOffset[i].X = brd.ReadInt32();
                    xVKInfo.xOffset[i].Y = brd.ReadInt32();
                }
                this.lVisDoorSize = brd.ReadInt64();
                // Picture bytes are read only when the stored length is positive. Otherwise
                // abVisDoorStream keeps whatever it already held.
                if (this.lVisDoorSize > 0)
                {
                    this.abVisDoorStream = brd.ReadBytes((int)lVisDoorSize);
                }
            }
            finally
            {
                brd.Close();
            }
        }

        /// <summary>
        /// Clears the length, the displayed image and the byte buffer together, so that saving
        /// writes no picture.
        /// </summary>
        public void ResetVisDoor()
        {
            this.lVisDoorSize = 0;
            this.picVisDoor.Image = null;
            this.abVisDoorStream = null;
        }

        public void ResetDefinePassword()
        {
            this.txtDefine.Text = "";
        }

        /// <summary>
        /// Also puts focus in the login box, so Process's empty-password path ends there in every
        /// mode.
        /// </summary>
        public void ResetLoginPassword()
        {
            this.txtLogin.Text = "";
            this.txtLogin.Focus();
        }
        public void ResetVerifyPassword()
        {
            this.txtVerify.Text = "";
        }

        /// <summary>
        /// Places the horizontal bar along the bottom edge and the vertical bar along the right
        /// edge. Their Maximum values and visibility are set in ScalePanelScrollbars.
        /// </summary>
        private void InitScrollbars()
        {
            this.vkHScrollBar.SmallChange = 2;
            this.vkHScrollBar.Location = new System.Drawing.Point(0, this.Height - this.vkHScrollBar.Height);
            this.vkHScrollBar.Minimum = 0;

            this.vkVScrollBar.SmallChange = 2;
            this.vkVScrollBar.Location = new System.Drawing.Point(this.Width - this.vkVScrollBar.Width, 0);
            this.vkVScrollBar.Minimum = 0;
        }


        /// <summary>
        /// Lays out the panel for the current mode. With a picture, it sizes the picture area and
        /// scrollbars. In non-Viskey login mode it shows a label and the login box. In non-Viskey
        /// define or verify mode it shows define and verify side by side. In PIN mode it shows the
        /// number pad. Pad keys are hidden first, so switching away from PIN mode hides them.
        /// </summary>
        public void InitPanel()
        {

            pnlPicture.Visible = true;
            picVisDoor.Location = new System.Drawing.Point(0, 0);
            if (picVisDoor.Image != null)
            {
                // EN100607 start
                picVisDoor.Size = new System.Drawing.Size(picVisDoor.Image.Width, picVisDoor.Image.Height);  
                pnlPicture.Location = new System.Drawing.Point(0, 0);
                // EN100607 stop
                ScalePanelScrollbars();
                InitScrollbars();
                this.Visible = true;
            }
            if (this.btnOne != null)
            {
                this.btnOne.Visible = false;
                this.btnTwo.Visible = false;
                this.btnThree.Visible = false;
                this.btnFour.Visible = false;
                this.btnFive.Visible = false;
                this.btnSix.Visible = false;
                this.btnSeven.Visible = false;
                this.btnEight.Visible = false;
                this.btnNine.Visible = false;
                this.btnZero.Visible = false;
                this.btnClear.Visible = false;
                this.btnEnter.Visible = false;
            }
            // Each call reloads the click-point bitmap for both the clean base and the hint image,
            // after disposing the previous image and Graphics so that gfxClickHint never refers to
            // an old image.
            if (picVisDoor.Image != null)
            {
                if (gfxClickHint != null)
                {
                    gfxClickHint.Dispose();
                    imgClickBase.Dispose();
                    picClickHint.Image.Dispose();
                }
                imgClickBase = dorlatoUtil.LoadImageRes("clickpoint.bmp");
                picClickHint.Image = dorlatoUtil.LoadImageRes("clickpoint.bmp");
                picClickHint.Size = new System.Drawing.Size(imgClickBase.Width, imgClickBase.Height);
                gfxClickHint = System.Drawing.Graphics.FromImage(picClickHint.Image);
            }

            if (vkBaseInstance.Mode == vkBase.tVKMode.vkmLogin && this.PWDMode != vkBase.tPWDMode.pmViskey)
            {
                // In login mode the box is inset by an eighth of the width on each side and sits a
                // twentieth of the height from the top. Both fractions are also divided by
                // HiResFactor.
                int yTop = this.Height / (20 * dorlatoUtil.HiResFactor);
                int xLeft = this.Width / (8 * dorlatoUtil.HiResFactor);
                int hgt = 20 * dorlatoUtil.HiResFactor;

                this.Visible = true;
                lblLogin.Bounds = new System.Drawing.Rectangle(xLeft, yTop, Width - xLeft * 2, hgt);
                txtLogin.Bounds = new System.Drawing.Rectangle(xLeft, yTop + hgt, Width - xLeft * 2, hgt);
                this.lblLogin.BringToFront();
                this.lblLogin.Visible = true;
                this.txtLogin.BringToFront();
                this.txtLogin.Visible = true;
                this.txtLogin.Focus();
            }
            else
            {
                this.lblLogin.Visible = false;
                this.txtLogin.Visible = false;
            }

            if (vkBaseInstance.Mode != vkBase.tVKMode.vkmLogin && this.PWDMode != vkBase.tPWDMode.pmViskey)
            {
                int yTop = this.Height / (20 * dorlatoUtil.HiResFactor);
                // Define and verify split the width at the middle, each with a small margin, and
                // define takes focus.
                int xLeft = this.Width / (20 * dorlatoUtil.HiResFactor);
                int hgt = 20 * dorlatoUtil.HiResFactor;

                this.Visible = true;
                lblDefine.Bounds = new System.Drawing.Rectangle(xLeft, yTop, Width / 2 - xLeft - 2, hgt);
                txtDefine.Bounds = new System.Drawing.Rectangle(xLeft, yTop + hgt, Width / 2 - xLeft - 2, hgt);
                lblVerify.Bounds = new System.Drawing.Rectangle(Width / 2, yTop, Width / 2 - xLeft - 2, hgt);
                txtVerify.Bounds = new System.Drawing.Rectangle(Width / 2, yTop + hgt, Width / 2 - xLeft - 2, hgt);
                this.txtDefine.BringToFront();
                this.txtVerify.BringToFront();
                this.lblDefine.BringToFront();
                this.lblVerify.BringToFront();
                this.lblVerify.Visible = true;
                this.txtVerify.Visible = true;
                this.lblDefine.Visible = true;
                this.txtDefine.Visible = true;
                this.txtDefine.Focus();
            }
            else
            {
                this.lblVerify.Visible = false;
                this.txtVerify.Visible = false;
                this.lblDefine.Visible = false;
                this.txtDefine.Visible = false;
            }

            // The pad keys are created the first time PIN mode is shown and reused after that.
            if (PWDMode == vkBase.tPWDMode.pmPIN)
            {
                if (this.btnOne == null)
                {
                    InitButtons();
                }
                this.btnOne.Visible = true;
                this.btnOne.BringToFront();
                this.btnTwo.Visible = true;
                this.btnTwo.BringToFront();
                this.btnThree.Visible = true;
                this.btnThree.BringToFront();
                this.btnFour.Visible = true;
                this.btnFour.BringToFront();
                this.btnFive.Visible = true;
                this.btnFive.BringToFront();
                this.btnSix.Visible = true;
                this.btnSix.BringToFront();
                this.btnSeven.Visible = true;
                this.btnSeven.BringToFront();
                this.btnEight.Visible = true;
                this.btnEight.BringToFront();
                this.btnNine.Visible = true;
                this.btnNine.BringToFront();
                this.btnZero.Visible = true;
                this.btnZero.BringToFront();
                this.btnClear.Visible = true;
                this.btnClear.BringToFront();
                this.btnEnter.Visible = true;
                this.btnEnter.BringToFront();
            }
        }

        public Image GetVisDoor()
        {
            return picVisDoor.Image;
        }

        /// <summary>
        /// Lets the user pick a picture, either with the plain file dialog or with frmPicSel,
        /// depending on visCrypt.Config.UseOldPictureDialog. Returns false when the name is empty,
        /// the file does not exist, the file is larger than MaxImageSize, or decoding fails. On
        /// success it keeps both the decoded image and the raw file bytes, then lays the panel out
        /// again.
        /// </summary>
        public bool LoadPictureFromFile()
        {
            string sFilename = "";
            if (visCrypt.Config.UseOldPictureDialog)
            {
                OpenFileDialog dlgImg;
                dlgImg = new OpenFileDialog();
                dlgImg.Filter = dorlatoLocalization.Get(this, "dlgOpen.Filter");
                dlgImg.ShowDialog();
                sFilename = dlgImg.FileName;
            }
            else
            {
                frmPicSel dlgPicSel;

                dlgPicSel = new frmPicSel();
                dlgPicSel.yShowBMP = false;
                dlgPicSel.yShowGIF = true;
                dlgPicSel.yShowPNG = true;
                dlgPicSel.yShowJPG = true;
                sFilename = dlgPicSel.ShowPreview();
            }

            if (sFilename != "")
            {
                if (System.IO.File.Exists(sFilename))
                {
                    FileInfo fi = new FileInfo(sFilename);
                    if (fi.Length > MaxImageSize)
                    {
                        string sMsg = dorlatoLocalization.Get(this, "PictureSize");
                        dorlatoUtil.MsgBoxErr(string.Format(sMsg, MaxImageSize.ToString()));
                        return false;
                    }
                    // The old image is disposed and its length and bytes are cleared before the
                    // new picture is loaded, so a failed load leaves no picture behind.
                    if (picVisDoor.Image != null)
                    {
                        picVisDoor.Image.Dispose();
                        ResetVisDoor();
                    }
                    try
                    {
                        // drawn from a 32 bpp copy: Mono's PictureBox shows no 24 bpp picture
                        picVisDoor.Image = new Bitmap(new Bitmap(File.OpenRead(sFilename)));
                        lVisDoorSize = fi.Length;
                        abVisDoorStream = new byte[lVisDoorSize];

                        // The same file is read a second time as raw bytes, so the saved stream is
                        // the original file rather than a re-encoded image. A short read shows a
                        // message, but the picture is still kept.
                        System.IO.FileStream strmImg =
                        new FileStream(sFilename, FileMode.Open, FileAccess.Read);
                        if (strmImg.Read(abVisDoorStream, 0, (int)lVisDoorSize) != (int)lVisDoorSize)
                        {
                            dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "PictureReadError"));
                        }

                        strmImg.Close();
                    }
                    catch
                    {
                        dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "NoPictureLoaded"));
                        return false;
                    }

                    InitPanel();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Rebuilds the displayed image from the first lVisDoorSize stored bytes through a
        /// read-only MemoryStream. With a length of 0 the picture stays empty.
        /// </summary>
        public void RestoreVisDoorFromStream()
        {
            if (picVisDoor.Image != null)
            {
                picVisDoor.Image.Dispose();
                picVisDoor.Image = null;
            }

            if (lVisDoorSize > 0)
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream(abVisDoorStream, 0, (int)lVisDoorSize, false);

                picVisDoor.Image = new Bitmap(new Bitmap(stream));
            }
        }
        /// <summary>
        /// Sizes pnlPicture to fit the panel and decides which scrollbars to show. A picture that
        /// overflows the panel by no more than a quarter of a cell on both axes gets no scrollbars.
        /// For example, with CellSize 30 the slack is 7 pixels, so a 247-pixel-wide picture still
        /// fits a 240-pixel panel.
        /// </summary>
        private void ScalePanelScrollbars()
        {
            bool bShowHScroll = true;
            bool bShowVScroll = true;

            this.vkVScrollBar.Value = this.vkVScrollBar.Minimum;
            this.vkHScrollBar.Value = this.vkHScrollBar.Minimum;
            pnlPicture.Size = new System.Drawing.Size(Width, Height);
            if (picVisDoor.Width <= pnlPicture.Width +(vkBaseInstance.CellSize / 4) && picVisDoor.Height <= pnlPicture.Height + (vkBaseInstance.CellSize / 4))
            {
                bShowHScroll = false;
                pnlPicture.Height = Height;
                bShowVScroll = false;
                pnlPicture.Width = Width;
            }
            else
            {
                // When scrolling is needed, the visible area first loses room for both bars, and
                // then each axis is checked. Width is checked again after the vertical decision
                // because dropping the vertical bar gives its width back to the panel.
                pnlPicture.Size = new System.Drawing.Size(Width - vkVScrollBar.Width, Height - vkHScrollBar.Height);
                if (picVisDoor.Width <= pnlPicture.Width)
                {
                    bShowHScroll = false;
                    pnlPicture.Height = Height;
                }
                if (picVisDoor.Height <= pnlPicture.Height)
                {
                    bShowVScroll = false;
                    pnlPicture.Width = Width;
                }
                if (picVisDoor.Width <= pnlPicture.Width)
                {
                    bShowHScroll = false;
                    pnlPicture.Height = Height;
                }
            }

            if (bShowHScroll)
            {
                // Maximum is the overflow plus LargeChange minus one, because the highest value a
                // user can reach is Maximum - LargeChange + 1. For example, a picture 400 wide in
                // a 224-wide area with LargeChange 10 gives Maximum 185, a reachable value of 176,
                // and the picture's right edge lands exactly at 224.
                this.vkHScrollBar.Maximum = picVisDoor.Width - pnlPicture.Width +
                                                            this.vkHScrollBar.LargeChange - 1;
                if (bShowVScroll)
                {
                    this.vkHScrollBar.Width = Width - vkVScrollBar.Width;
                }
                else
                {
                    this.vkHScrollBar.Width = Width;
                }
            }
            if (bShowVScroll)
            {
                this.vkVScrollBar.Maximum = picVisDoor.Height - pnlPicture.Height +
                                                            this.vkVScrollBar.LargeChange - 1;
                if (bShowHScroll)
                {
                    this.vkVScrollBar.Height = Height - vkHScrollBar.Height;
                }
                else
                {
                    this.vkVScrollBar.Height = Height;
                }
            }

            this.vkHScrollBar.Visible = bShowHScroll;
            this.vkVScrollBar.Visible = bShowVScroll;
        }

        /// <summary>
        /// Acts only while the hint is visible. The tick sleeps a further iDelay on the UI thread
        /// before hiding the hint and stopping the timer, so the hint stays up for roughly two
        /// intervals after release.
        /// </summary>
        private void vkTimer_Tick(object sender, EventArgs e)
        {
            if (picClickHint.Visible)
            {
                System.Threading.Thread.Sleep(iDelay);
                picClickHint.Hide();
                vkTimer.Enabled = false;
                this.Invalidate();
            }
        }

        private void vkVScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // Scrolling moves the picture by the negative scroll value inside pnlPicture, which
            // clips it.
            picVisDoor.Top = (-vkVScrollBar.Value);
            picVisDoor.Invalidate();
        }

        private void vkHScrollBar_ValueChanged(object sender, EventArgs e)
        {
            picVisDoor.Left = (-vkHScrollBar.Value);
            picVisDoor.Invalidate();
        }

        /// <summary>
        /// Viskey mode only. Each press within the length limit is passed to vkBaseInstance in
        /// picture coordinates. Then OnPwdChanged is raised, the numbered hint is shown if
        /// yClickHint is 1, and a sound plays if yClickSound is 1. The sound is the configured file
        /// when it exists and the default sound otherwise.
        /// </summary>
        private void picVisDoor_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.PWDMode == vkBase.tPWDMode.pmViskey)
            {
                // quite simple -> Password-Länge in Viskey-Gestaltung EN110130 reactivated
                if (this.vkBaseInstance.ClickCount <= vkBaseInstance.MaxPwdLen)
                {
                    vkBaseInstance.Click(e.X, e.Y);
                    
                    if (OnPwdChanged != null)
                    { // EN103525 start
                        OnPwdChanged(this, vkBaseInstance.Password);
                    }// EN103525 stop
                    if (this.xVKInfo.yClickHint == 1)
                    {
                        ShowClickHint(sender, e);
                    }

                    if (this.xVKInfo.yClickSound == 1)
                    {
                        if (System.IO.File.Exists(gsSoundFilename))
                        {
                            dorlatoUtil.PlaySoundFile(gsSoundFilename);
                        }
                        else
                        {
                            dorlatoUtil.PlaySoundDefault();
                        }
                    }
                }
                else
                {
                    dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "PasswordToLong"), 
                                    System.Windows.Forms.MessageBoxButtons.OK, 
                                    System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// In Viskey mode, releasing the button starts the timer that hides the hint. With fast
        /// login enabled, the password clicked so far is checked after every release; the first
        /// match copies it into the login box and raises OnFastLogin.
        /// </summary>
        private void picVisDoor_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.PWDMode == vkBase.tPWDMode.pmViskey)
            {
                vkTimer.Enabled = true;
            }

            if (this.xVKInfo.yFastLogin == 1)
            {
                if (PasswordOK(vkBaseInstance.Password))
                {
                    this.txtLogin.Text = vkBaseInstance.Password;
                    if (OnFastLogin != null)
                    {
                        OnFastLogin(this);
                    }
                }
            }
        }

        /// <summary>
        /// Repaints the hint from the clean base, draws the current click count near its centre
        /// with small offsets scaled by HiResFactor, and centres the hint on the click. Picture
        /// coordinates are converted to pnlPicture coordinates by adding the picture's scroll
        /// offset. For example, with Left -50, e.X 100 and a 20-wide hint, X is 40.
        /// </summary>
        private void ShowClickHint(object sender, MouseEventArgs e)
        {
            Int32 clkSize = 8;
            Int32 cirX = (picClickHint.Width / 2) - (clkSize * dorlatoUtil.HiResFactor) / 2 + dorlatoUtil.HiResFactor;
            Int32 cirY = (picClickHint.Height / 2) - (clkSize * dorlatoUtil.HiResFactor) / 2 - 2 * dorlatoUtil.HiResFactor - 1;
            gfxClickHint.DrawImage(imgClickBase, 0, 0);
            Font clickCounterFont = new Font("Tahoma", (float)clkSize, FontStyle.Bold);
            Brush clickCounterBrush = new SolidBrush(Color.FromArgb(0, 0, 0));
            gfxClickHint.DrawString(vkBaseInstance.ClickCount.ToString(), clickCounterFont, clickCounterBrush, cirX, cirY);
            clickCounterFont.Dispose();
            clickCounterBrush.Dispose();
            picClickHint.Location = new System.Drawing.Point(picVisDoor.Left + e.X - picClickHint.Image.Width / 2,
                                                    picVisDoor.Top + e.Y - picClickHint.Image.Height / 2);
            picClickHint.BringToFront();
            picClickHint.Show();
        }

        private void txtLogin_TextChanged(Object sender, EventArgs e)
        {
            if (OnPwdChanged != null)
            {
                OnPwdChanged(this, this.txtLogin.Text);
            }
        }
        private void txtDefine_TextChanged(Object sender, EventArgs e)
        {
            if (OnPwdChanged != null)
            {
                OnPwdChanged(this, this.txtDefine.Text);
            }
        }
        private void txtVerify_TextChanged(Object sender, EventArgs e)
        {
            if (OnPwdChanged != null)
            {
                OnPwdChanged(this, this.txtVerify.Text);
            }
        }

        /// <summary>
        /// Processes the entered password for the current mode. In Viskey mode, a define step
        /// copies the clicked password and switches to verify with clicks cleared, and a mismatched
        /// verify sends it back to define. In text and PIN modes the boxes already hold the input,
        /// so define and verify are compared directly. An empty password in any state clears all
        /// three boxes.
        /// </summary>
        public void Process()
        {
            bool bIsEmptyPWD = false;

            if (this.PWDMode == vkBase.tPWDMode.pmViskey)
            {
                if (vkBaseInstance.Mode == vkBase.tVKMode.vkmLogin)
                {
                    this.txtLogin.Text = vkBaseInstance.Password;
                    if (this.txtLogin.Text == "")
                    {
                        bIsEmptyPWD = true;
                    }
                }
                else if (vkBaseInstance.Mode == vkBase.tVKMode.vkmDefine)
                {
                    gbDefinitionOK = false;
                    this.txtDefine.Text = vkBaseInstance.Password;

                    if (this.txtDefine.Text == "")
                    {
                        bIsEmptyPWD = true;
                    }
                    else
                    {
                        dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "ReenterPassword"));
                        vkBaseInstance.Mode = vkBase.tVKMode.vkmVerify;
                        vkBaseInstance.Reset();
                    }
                }
                else if (vkBaseInstance.Mode == vkBase.tVKMode.vkmVerify)
                {
                    this.txtVerify.Text = vkBaseInstance.Password;

                    if (this.txtVerify.Text == "")
                    {
                        bIsEmptyPWD = true;
                    }
                    else if (this.txtDefine.Text != this.txtVerify.Text)
                    {
                        dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "PasswordDifferent"));
                        ResetDefinePassword();
                        vkBaseInstance.Mode = vkBase.tVKMode.vkmDefine;
                        vkBaseInstance.Reset();
                    }
                    else
                    {
                        dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "PasswordOK"));
                        gbDefinitionOK = true;
                    }
                }
            }
            else
            {
                // In text and PIN modes, any define or verify check starts as not OK until both
                // boxes agree and are not empty.
                gbDefinitionOK = false;
                if (vkBaseInstance.Mode == vkBase.tVKMode.vkmLogin)
                {
                    if (this.txtLogin.Text == "")
                    {
                        bIsEmptyPWD = true;
                    }
                }
                else if (vkBaseInstance.Mode == vkBase.tVKMode.vkmDefine ||
                        vkBaseInstance.Mode == vkBase.tVKMode.vkmVerify)
                {
                    if (this.txtDefine.Text == "")
                    {
                        bIsEmptyPWD = true;
                    }
                    else if (this.txtDefine.Text != this.txtVerify.Text)
                    {
                        dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "PasswordDifferent"));
                        ResetDefinePassword();
                        ResetVerifyPassword();
                        this.txtDefine.Focus();
                    }
                    else
                    {
                        // On a match, vkBaseInstance moves to verify mode and the definition is
                        // marked OK.
                        vkBaseInstance.Mode = vkBase.tVKMode.vkmVerify;
                        gbDefinitionOK = true;
                    }
                }
            }
            if (bIsEmptyPWD)
            {
                dorlatoUtil.MsgBox(dorlatoLocalization.Get(this, "EmptyPasswordNotAllowed"));
                ResetDefinePassword();
                ResetVerifyPassword();
                ResetLoginPassword();
            }
        }
    }
}

/*
 * A panel that behaves as a dialog window. It paints a border, a background, a caption bitmap
 * strip and bold caption text, and it owns a close button that stays at the top-right corner on
 * resize. Its static members act on the top form of the modal stack held by GfxPanel: they expose
 * that form, resize it to the stored margins and close it. Closing, from the button or from
 * CloseModalWindow, goes through the virtual OnClose, which pops the form off the stack when it is
 * on top and then hides it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace dorlato
{
    public class GfxForm : GfxPanel
    {
        /// <summary>
        /// ResizeModalWindow reads Left and Top as offsets from the parent, and Width and Height as
        /// the right and bottom margins rather than a size. For example, a 480x640 parent with
        /// (10,20,10,20) gives bounds 10,20,460,600.
        /// </summary>
        static Rectangle rectOldMargin = new Rectangle();
        /// <summary>
        /// Terminate sets this and IsTerminated reads it; nothing shown here clears it.
        /// </summary>
        static bool gyTerminate = false;

        public static event EventHandler DialogShow;
        public static event EventHandler DialogClose;

        Bitmap bmpCaptionBackground = null;
        ImageAttributes attrImage = null;

        GfxButton btnClose = null;

        Color colBorder = Color.Black;
        Color colCaption = Color.Black;
        Color colCaptionShadow = Color.Black;

        bool gyCloseButtonClicked = false;

        public GfxForm(Bitmap bmpCaptionBackground, Bitmap bmpCloseNormal, Bitmap bmpClosePressed, 
            Color colTransparent, ImageAttributes attrImage, bool yShowCloseButton) : base (false)
        {
            // Marks the panel as a form so IsTheCurrentModalForm can recognise it.
            gyIsForm = true;
            this.bmpCaptionBackground = bmpCaptionBackground;
            this.attrImage = attrImage;

            btnClose = new GfxButton(bmpCloseNormal, bmpClosePressed, 0, 0, colTransparent);
            btnClose.Visible = yShowCloseButton;
            btnClose.OnClick += new EventHandler(btnClose_Click);
            AddGfxControl(btnClose);
        }

        public Color BorderColor
        {
            get { return colBorder; }
            set { colBorder = value; }
        }

        public Color CaptionColor
        {
            get { return colCaption; }
            set { colCaption = value; }
        }

        public Color CaptionShadowColor
        {
            get { return colCaptionShadow; }
            set { colCaptionShadow = value; }
        }

        /// <summary>
        /// Adds the one-pixel border drawn above the caption bitmap.
        /// </summary>
        public int CaptionBottom { get { return 1 + bmpCaptionBackground.Height; } }

        public static bool ModalWindowVisible
        {
            get { return ((frmModal != null) && frmModal.Visible); }
        }

        public static GfxForm ModalWindow
        {
            // Returns null when the stack is empty. The cast throws if the top panel is not a
            // GfxForm.
            get { return ((GfxForm)frmModal); }
        }

        public static void ResizeModalWindow()
        {
            if (frmModal != null)
            {
                frmModal.Bounds = new Rectangle(rectOldMargin.Left, rectOldMargin.Top,
                    frmModal.Parent.Width - rectOldMargin.Width - rectOldMargin.Left,
                    frmModal.Parent.Height - rectOldMargin.Height - rectOldMargin.Top);
            }
        }

        public static bool IsTerminated { get { return gyTerminate; } }
        public static void Terminate() { gyTerminate = true; }

        public static void CloseModalWindow()
        {
            if (frmModal != null)
            {
                ((GfxForm)frmModal).OnClose();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Runs after the base resize so the button follows the new width, inset 5 scaled units
            // from the top and right edges.
            btnClose.Top = 5 * gnHiResFactor;
            btnClose.Left = this.ClientSize.Width - btnClose.Width - 5 * gnHiResFactor;
        }

        protected override void PaintBackground(Graphics gfx)
        {
            // Border
            Pen p = new Pen(BorderColor);
            // The outline of DrawRectangle covers one pixel more than the given size, hence
            // Width-1 and Height-1. The fill below then covers only the one-pixel-inset interior.
            gfx.DrawRectangle(p, new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1));
            p.Dispose();

            // Window background
            Brush b = new SolidBrush(BackColor);
            gfx.FillRectangle(b, new Rectangle(1, 1, ClientSize.Width - 2, ClientSize.Height - 2));
            b.Dispose();

            // Caption background
            dorlatoUtil.DrawImage(gfx, bmpCaptionBackground, new Rectangle(1, 1, ClientSize.Width - 2, bmpCaptionBackground.Height), attrImage);

            // Caption text
            Font font = new Font(Font.Name, Font.Size, FontStyle.Bold);
            int left = 5 * gnHiResFactor;
            int top = 1 * gnHiResFactor;

            // The shadow is the same text one pixel lower, drawn first so the main caption colour
            // lands on top of it.
            if (gnHiResFactor == 2) // add text shadow to improve readability in hires devices
            {
                b = new SolidBrush(CaptionShadowColor);
                gfx.DrawString(Text, font, b, left, top + 1);
                b.Dispose();
            }

            b = new SolidBrush(CaptionColor);
            gfx.DrawString(Text, font, b, left, top);
            b.Dispose();
            font.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        public bool CloseButtonVisible
        {
            get { return btnClose.Visible; }
            set { btnClose.Visible = value; }
        }

        public bool CloseButtonClicked { get { return gyCloseButtonClicked; } }

        public virtual void OnClose()
        {
            // A form that is not on top of the stack is hidden but stays in the list.
            if (frmModal == this)
                ModalFormRemove(this);
            Visible = false;
        }

        public virtual void OnBeforeShow()
		{}

        public virtual void OnAfterShow()
        {}

        protected void btnClose_Click(object sender, EventArgs e)
        {
            // The flag is set before OnClose so overrides can tell a button close from a
            // programmatic one. Nothing here resets it.
            gyCloseButtonClicked = true;
            OnClose();
        }
    }
}

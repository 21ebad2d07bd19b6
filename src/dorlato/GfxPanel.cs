/*
 * A control that hosts lightweight drawn controls and passes painting and pointer input on to
 * them. OnPaint fills the background through the virtual PaintBackground, then paints each child
 * in list order. When double buffering is on, it draws into a back-buffer bitmap that is copied to
 * the screen in one draw. A mouse-down is offered to the children in list order; the first to
 * accept it receives the following moves and the up. A static list shared by all panels forms a
 * modal stack, and while that list is non-empty only its top panel handles pointer input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace dorlato
{
    public class GfxPanel : Control
    {
        protected static int gnHiResFactor = dorlatoUtil.HiResFactor;

        /// <summary>
        /// Shared by every panel. The last element is the top of the modal stack, which frmModal
        /// returns.
        /// </summary>
        protected static ArrayList lstModalForm = new ArrayList();

        private Brush gxDefaultBrush;
        private ArrayList lstControl = new ArrayList();
        /// <summary>
        /// Holds the control that accepted the last mouse-down. It is cleared on each new down and
        /// after the up.
        /// </summary>
        private GfxControl ctlCurrent = null;

        // double buffering
        private bool gyDoubleBuffering = false;
        private Image imgDoubleBuffer = null;

        protected bool gyIsForm = false;
        protected bool gyIsDisposed = false;

        public GfxPanel(bool yDoubleBuffering)
        {
            gxDefaultBrush = new SolidBrush(Color.Black);
            gyDoubleBuffering = yDoubleBuffering;
        }

        // Protect against two stage disposing
        protected override void Dispose(bool disposing)
        {
            gyIsDisposed = true;
            gxDefaultBrush.Dispose();
            if (imgDoubleBuffer != null)
                imgDoubleBuffer.Dispose();
            base.Dispose(disposing);
        }

        public bool IsDisposed
        {
            get { return gyIsDisposed; }
        }

        protected static GfxPanel frmModal
        {
            get
            {
                if (lstModalForm.Count > 0) return (GfxPanel)lstModalForm[lstModalForm.Count - 1];
                else return null;
            }
        }

        protected static void ModalFormAdd(GfxPanel frm)
        {
            lstModalForm.Add(frm);
        }

        protected static bool ModalFormExists(GfxPanel frm)
        {
            return lstModalForm.Contains(frm);
        }

        protected static void ModalFormRemove(GfxPanel frm)
        {
            lstModalForm.Remove(frm);
        }        

        public void AddGfxControl(GfxControl ctl)
        {
            lstControl.Add(ctl);
            // The control records this panel as its parent. RemoveGfxControl clears that link
            // before dropping the control from the list.
            ctl.ParentPanel = this;
        }

        public void RemoveGfxControl(GfxControl ctl)
        {
        	ctl.ParentPanel = null;
            lstControl.Remove(ctl);
        }

        public void RemoveGfxControlAt(int i)
        {
            // Clears the parent first, while index i still refers to this control.
            GfxControl(i).ParentPanel = null;
            lstControl.RemoveAt(i);
        }

        public GfxControl GfxControl(int i)
        {
            return (GfxControl)lstControl[i];
        }

        public int GfxControlCount
        {
            get { return lstControl.Count; }
        }

        public new Brush DefaultBrush
        {
            get { return gxDefaultBrush; }
        }

        public bool IsForm
        {
            get { return gyIsForm; }
        }

        public bool IsTheCurrentModalForm
        {
            get 
            {
                return gyIsForm && Visible && (frmModal == this); 
            }
        }
        public bool HandleMouseEvents
        {
            // Only the top modal form, or any panel when no modal form is open, handles pointer
            // input.
            get { return ((frmModal == null) || (frmModal == this)); }
        }

        protected override void OnResize(EventArgs e)
        {
            if (gyDoubleBuffering) 
            {
                if (imgDoubleBuffer != null)
                    imgDoubleBuffer.Dispose();
                // Max(...,1) keeps the bitmap at least 1x1 for a zero-sized control. The buffer is
                // recreated on every resize so it always matches the control size.
                imgDoubleBuffer = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
            }
        }

        // Prevents flickering since default OnPaintBackground use e. graphics
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected virtual void PaintBackground(Graphics gfx)
        {
            Brush b = new SolidBrush(this.BackColor);
            gfx.FillRectangle(b, ClientRectangle);
            b.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gfx;
            if (gyDoubleBuffering) 
            {
                // Draws into the back buffer that OnResize allocated.
                gfx = Graphics.FromImage(imgDoubleBuffer);
            }
            else
                gfx = e.Graphics;

            PaintBackground(gfx);

            // Controls paint in list order, so later ones draw over earlier ones.
            for (int i = 0; i < lstControl.Count; i++)
            {
                GfxControl ctl = (GfxControl)lstControl[i];
                ctl.Paint(gfx);
            }
            if (gyDoubleBuffering) 
            {
                // output back buffer
                e.Graphics.DrawImage(imgDoubleBuffer, 0, 0);
                // Only the Graphics created by FromImage is disposed; e.Graphics belongs to the
                // paint event.
                gfx.Dispose();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Cleared before the modal check, so a press blocked by a modal form leaves no control
            // to receive later moves or the up.
            ctlCurrent = null;
            if (!HandleMouseEvents)
                return;

            // The earliest control in list order that reports a hit takes the press, and controls
            // after it are not asked.
            for (int i = 0; i < lstControl.Count; i++)
            {
                GfxControl ctl = GfxControl(i);
                if (ctl.HandleMouseDown(e.X, e.Y))
                {
                    ctlCurrent = ctl; // set current control handling this mouse event
                    return;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!HandleMouseEvents)
                return;

            if (ctlCurrent != null)
            {
                ctlCurrent.HandleMouseMove(e.X, e.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!HandleMouseEvents)
                return;

            if (ctlCurrent != null)
            {
                ctlCurrent.HandleMouseUp(e.X, e.Y);
                ctlCurrent = null;
            }
        }
    }
}

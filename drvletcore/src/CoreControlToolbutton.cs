/*
 * Replaces a Button's painting with one image chosen by state. Hover and pressed are flags set
 * from mouse events, while focus and enabled are read from the control. Each change invalidates
 * the button so OnPaint redraws it. A missing state image falls back to ImageNormal, and nothing
 * is drawn when that is null too.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// A toolbar button drawn from one image for each state: normal, focus, hover, pressed and
    /// disabled.
    /// </summary>
    public class CoreControlToolbutton : Button
    {
        private bool m_blHover;
        private bool m_blPressed;

        public Image ImageNormal { get; set; }
        public Image ImageFocus { get; set; }
        public Image ImageHover { get; set; }
        public Image ImagePressed { get; set; }
        public Image ImageDisabled { get; set; }

        public CoreControlToolbutton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            BackColor = Color.Transparent;
            UseVisualStyleBackColor = false;
        }

        /// <summary>
        /// The image of the state the button is in, falling back to the normal one.
        /// </summary>
        public Image CurrentImage
        {
            get
            {
                // The order of priority is disabled, pressed, hover, focused, normal. A pressed
                // button under the mouse shows ImagePressed, not ImageHover.
                Image image = !Enabled ? ImageDisabled
                    : m_blPressed ? ImagePressed
                    : m_blHover ? ImageHover
                    : Focused ? ImageFocus
                    : ImageNormal;
                return image ?? ImageNormal;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Base painting is skipped entirely. Clearing to the parent's colour stands in for the
            // transparent back colour, and the image is then centred at its own size, without
            // scaling.
            e.Graphics.Clear(Parent?.BackColor ?? SystemColors.Control);
            Image image = CurrentImage;
            if (image != null)
            {
                e.Graphics.DrawImage(image, (Width - image.Width) / 2, (Height - image.Height) / 2, image.Width, image.Height);
            }
        }

        /// <summary>
        /// Takes the flag by ref, so each mouse handler sets its own field and repaints in one
        /// call.
        /// </summary>
        private void SetState(ref bool a_blState, bool a_blValue)
        {
            a_blState = a_blValue;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e) { SetState(ref m_blHover, true); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { SetState(ref m_blHover, false); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { SetState(ref m_blPressed, true); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { SetState(ref m_blPressed, false); base.OnMouseUp(e); }
        protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
        protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
    }
}

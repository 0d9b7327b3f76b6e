/*
 * A fixed-list combo box that measures and draws each item itself. Image items get a height capped
 * at 64 and are drawn scaled down to fit. Other items are drawn as text in the disabled, highlight
 * or fore colour. Delete passes the selected index and item to CallbackDelete, whose result marks
 * the key as handled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The branded combo box. It draws its items itself, so that an item may be an Image (drawn
    /// scaled into the item), and the Delete key offers the selected item to CallbackDelete.
    /// </summary>
    public class CoreControlComboBox : ComboBox
    {
        /// <summary>
        /// Asked to delete an item; true when it was handled.
        /// </summary>
        public delegate bool DelegateDelete(CoreControlComboBox a_corecontrolcombobox, int a_iIndex, object a_objectItem);

        public DelegateDelete CallbackDelete { get; set; }

        public CoreControlComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            // OwnerDrawVariable makes the list call OnMeasureItem for each item, so image items
            // can be taller than text rows.
            DrawMode = DrawMode.OwnerDrawVariable;
            FlatStyle = FlatStyle.Flat;
            ForeColor = BrandingColors.DarkGray;
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);
            if (e.Index >= 0 && e.Index < Items.Count && Items[e.Index] is Image image)
            {
                // An image 100 high gets an item 64 high, and one 40 high gets 40. Non-image items
                // keep the height the base measure gave.
                e.ItemHeight = Math.Min(image.Height, 64);
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                object objectItem = Items[e.Index];
                if (objectItem is Image image)
                {
                    // The scale never exceeds 1, so images only shrink. A 200x100 image in a
                    // 150x64 item gives min(0.75, 0.64) = 0.64 and is drawn 128x64 at the item's
                    // top-left.
                    float fScale = Math.Min(1f, Math.Min((float)e.Bounds.Width / image.Width, (float)e.Bounds.Height / image.Height));
                    e.Graphics.DrawImage(image, e.Bounds.X, e.Bounds.Y, image.Width * fScale, image.Height * fScale);
                }
                else
                {
                    Color color = !Enabled ? BrandingColors.DisabledText : ((e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor);
                    TextRenderer.DrawText(e.Graphics, GetItemText(objectItem), e.Font ?? Font, e.Bounds, color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                }
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && CallbackDelete != null && SelectedIndex >= 0)
            {
                e.Handled = CallbackDelete(this, SelectedIndex, SelectedItem);
            }
            base.OnKeyDown(e);
        }
    }
}

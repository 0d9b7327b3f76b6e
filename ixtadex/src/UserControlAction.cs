using drvletcore;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ixtadex
{
	/************************************************************
	 * Class: UserControlAction
	 * 
	 */
	public partial class UserControlAction : UserControl
	{
		// Binary Indicators
		bool m_blDroppingOn = false;
		bool m_blMouseOver = false;
		bool m_blShowingInvalid = false;

		// Applied Colors
		readonly Color m_colorHover = SystemColors.ActiveBorder;
		readonly Color m_colorSelected = BrandingColors.DarkTeal;


		/**************************************
		 * Constructor: UserControlAction
		 * 
		 */
		public UserControlAction(ActionInfo a_actioninfo, bool a_blSelected = false)
		{
			// Store values
			ActionInfo = a_actioninfo;

			// Init logic
			InitializeComponent();

			// Tune the UI
			m_corecontrollabelDetails.Font = new Font(m_corecontrollabelDetails.Font, FontStyle.Italic);
			// ColorInfo is replaced as a whole, so the existing background is copied in to keep
			// it.
			m_corecontrollabelDetails.ColorNormal = new CoreControlLabel.ColorInfo() {
				Text = SystemColors.GrayText,
				Background = m_corecontrollabelDetails.ColorNormal.Background
			};
			m_corecontrollabelTitle.ColorDisabled = new CoreControlLabel.ColorInfo() {
				Text = BrandingColors.DisabledTextOnLightGray,
				Background = m_corecontrollabelTitle.ColorDisabled.Background
			};
			m_corecontrollabelDetails.ColorDisabled = new CoreControlLabel.ColorInfo() {
				Text = BrandingColors.DisabledTextOnLightGray,
				Background = m_corecontrollabelDetails.ColorDisabled.Background
			};
			m_panelDivider.BackColor = BrandingColors.DarkTeal;

			// Set initial values
			Selected = a_blSelected;

			// Refresh the controls
			UpdateControls();
		}

		/**************************************
		 * Method: UpdateControls
		 * 
		 */
		public void UpdateControls()
		{
			// Update the button
			m_corecontrollabelButton.Visible = (ActionInfo.Config.Button != 0);
			m_corecontrollabelButton.Text = ActionInfo.Config.Button.ToString();

			// Update the image
			m_picturebox.Image = ActionInfo.Config.GraphicImage;
			// With no image, or one as large as the 48x48 box or larger, the image is zoomed to
			// fit.
			if ((m_picturebox.Image == null) || (m_picturebox.Image.Width >= m_picturebox.MaximumSize.Width) || (m_picturebox.Image.Height >= m_picturebox.MaximumSize.Height))
			{
				m_picturebox.SizeMode = PictureBoxSizeMode.Zoom;
				m_picturebox.Padding = new Padding(0);
			}
			else
			{
				m_picturebox.SizeMode = PictureBoxSizeMode.Normal;
				// A smaller image keeps its own size and is centred vertically with top padding.
				// For example, a 32 high image gets (48 - 32) / 2 = 8.
				int nVPadding = ((m_picturebox.MaximumSize.Height - m_picturebox.Image.Height) / 2);
				m_picturebox.Padding = new Padding(0, nVPadding, 0, 0);
			}

			// Update the labels
			m_corecontrollabelTitle.Text = ActionInfo.Config.Name;
			m_corecontrollabelDetails.Text = ActionInfo.Details;

			// Set the invalid look for the label
			if (ActionInfo.Valid)
			{
				// The flag means the fonts are rebuilt only when validity changes. A new
				// Font(font, style) replaces the whole style, so other styles on the title are
				// dropped.
				if (m_blShowingInvalid)
				{
					m_blShowingInvalid = false;
					m_corecontrollabelTitle.Font = new Font(m_corecontrollabelTitle.Font, FontStyle.Regular);
				}
			}
			else if (!m_blShowingInvalid)
			{
				m_blShowingInvalid = true;
				m_corecontrollabelTitle.Font = new Font(m_corecontrollabelTitle.Font, FontStyle.Strikeout);
			}
		}

		/**************************************************************/
		/* MARK: Properties                                           */
		/**************************************************************/

		/**************************************
		 * Property: ActionInfo
		 * 
		 */
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ActionInfo ActionInfo
		{
			// Return member values
			get;
			// Setting this does not refresh the display. Call UpdateControls afterwards.
			set;
		}

		/**************************************
		 * Property: Dragging
		 * 
		 */
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Dragging
		{
			// Return member values
			get
			{
				// Dragging is stored as the inner panel's Enabled flag. Turning it off also
				// disables every child control.
				return (!m_tablelayoutpanel.Enabled);
			}

			// Store member values     
			set
			{
				// Check for a value change
				if (Dragging != value)
				{
					// Store the value
					m_tablelayoutpanel.Enabled = !value;
					// A drop highlight left over from an earlier drag is cleared whenever dragging
					// starts or stops.
					m_blDroppingOn = false;
					UpdateColor();
				}
			}
		}

		/**************************************
		 * Property: DroppingOn
		 * 
		 */
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool DroppingOn
		{
			// Return member values
			get
			{
				return (m_blDroppingOn);
			}

			// Store member values     
			set
			{
				// Check for a value change
				if (m_blDroppingOn != value)
				{
					// Store the value
					m_blDroppingOn = value;
					UpdateColor();
				}
			}
		}

		/**************************************
		 * Property: MouseOver
		 * 
		 */
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool MouseOver
		{
			// Return member values
			get
			{
				return (m_blMouseOver);
			}

			// Store member values     
			set
			{
				// Check for a value change
				if (m_blMouseOver != value)
				{
					// Store the value
					m_blMouseOver = value;
					UpdateColor();
				}
			}
		}

		/**************************************
		 * Property: Selected
		 * 
		 */
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Selected
		{
			// Return member values
			get
			{
				// Selection has no field of its own. It is read back from the strip's colour, so
				// any other write to m_panelSelected.BackColor changes what Selected returns.
				return (m_panelSelected.BackColor == m_colorSelected);
			}

			// Store member values     
			set
			{
				// Store the value
				m_panelSelected.BackColor = ((value) ? m_colorSelected : Color.Transparent);
			}
		}

		/**************************************************************/
		/* MARK: Event Handlers                                       */
		/**************************************************************/

		/**************************************
		 * Method: Control_Click
		 * 
		 */
		private void Control_Click(object sender, EventArgs e)
		{
			OnClick(e);
		}

		/**************************************
		 * Method: Control_MouseDown
		 * 
		 */
		private void Control_MouseDown(object sender, MouseEventArgs e)
		{
			OnMouseDown(e);
		}

		/**************************************
		 * Method: Control_MouseMove
		 * 
		 */
		private void Control_MouseMove(object sender, MouseEventArgs e)
		{
			// The event is raised with the child's arguments, so coordinates are relative to the
			// child that received the mouse, not to this control.
			OnMouseMove(e);
		}

		/**************************************
		 * Method: Control_MouseUp
		 * 
		 */
		private void Control_MouseUp(object sender, MouseEventArgs e)
		{
			OnMouseUp(e);
		}

		/**************************************
		 * Method: Control_MouseEnter
		 * 
		 */
		private void Control_MouseEnter(object sender, EventArgs e)
		{
			// Toggle the state of the control
			MouseOver = true;
		}

		/**************************************
		 * Method: Control_MouseLeave
		 * 
		 */
		private void Control_MouseLeave(object sender, EventArgs e)
		{
			// Toggle the state of the control
			MouseOver = false;
		}

		/**************************************************************/
		/* MARK: Private Methods                                      */
		/**************************************************************/

		/**************************************
		 * Method: UpdateColor
		 * 
		 */
		private void UpdateColor()
		{
			// Check for a toggled state
			Color colorBackground = Color.Transparent;
			// Hover and drop target share one colour. Dragging is checked last, so it overrides
			// both and leaves the entry transparent.
			if (MouseOver)
			{
				colorBackground = m_colorHover;
			}

			// Check for a toggled state
			if (DroppingOn)
			{
				colorBackground = m_colorHover;
			}

			// Check for a toggled state
			if (Dragging)
			{
				colorBackground = Color.Transparent;
			}

			// Apply the colors
			m_tablelayoutpanelMain.BackColor = colorBackground;
			// Repaints now rather than waiting for the next paint message, so the highlight keeps
			// up with the drag.
			this.Update();
		}
	}
}

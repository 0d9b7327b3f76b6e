using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace drvletcore {
	/*
The checkbox
Example:
public void Test() {
	CoreControlToggle corecontrolToggle = new CoreControlToggle();
	corecontrolToggle.Text = "CoreControlToggle";
	corecontrolToggle.TextChecked = "CHK";
	corecontrolToggle.TextUnChecked = "UNCHK";
	corecontrolToggle.Checked = false;

	// parent
	this.Controls.Add(corecontrolToggle);
}

	*/
	public class CoreControlToggle :UserControl {
		public CoreControlToggle () {
			InitializeComponent();


#pragma warning disable CS0618 // Type or member is obsolete
			// The properties set here are the new-declared ones hidden from the designer. A host
			// form therefore never serializes values for them, and these constructor settings stay
			// in force.
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = false;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
			this.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Padding = new System.Windows.Forms.Padding(0);
			this.UseWaitCursor = false;
#pragma warning restore CS0618 // Type or member is obsolete


			// Runs after InitializeComponent, so the transparent back color is the final value and
			// the parent shows through around the pill.
			UpdateColors();

			// prevent captured image
			this.BackgroundImage = null;
			this.BackgroundImageLayout = ImageLayout.Tile;

		}

		[Description("The text to show when checked."), Browsable(true), DefaultValue("checked")]
		public string TextChecked { get; set; } = "CHK";

		[Description("The text to show when it is not checked."), Browsable(true), DefaultValue("unchecked")]
		public string TextUnChecked { get; set; } = "UNCHK";

		[Description("Is the control checked?"), Browsable(true), DefaultValue(false)]
		public bool Checked {
			get {
				// The state lives only in the inner checkbox; this control keeps no copy of it.
				return m_checkbox.Checked;
			}
			set {
				// A changed value raises the inner CheckedChanged, which refreshes the caption.
				// Assigning the current value raises nothing and leaves the caption as it is.
				m_checkbox.Checked = value;
			}
		}

		/// <summary>
		/// Gets or sets the automatic scaling mode of the control.
		/// </summary>
		/// <value>The auto scale mode.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Windows.Forms.AutoScaleMode AutoScaleMode {
			// These new-declared properties only forward to the base. They exist to carry
			// Browsable(false) and Hidden, so the designer neither shows nor writes them.
			get {
				return base.AutoScaleMode;
			}
			set {
				base.AutoScaleMode = value;
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether the control scrolls automatically.
		/// </summary>
		/// <value>The auto scroll.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new bool AutoScroll {
			get {
				return base.AutoScroll;
			}
			set {
				base.AutoScroll = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a control will be automatically resized to display its contents.
		/// </summary>
		/// <value>The auto size.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new bool AutoSize {
			get {
				return base.AutoSize;
			}
			set {
				base.AutoSize = value;
			}
		}

		/// <summary>
		/// Gets or sets how the control resizes itself when auto sizing.
		/// </summary>
		/// <value>The auto size mode.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Windows.Forms.AutoSizeMode AutoSizeMode {
			get {
				return base.AutoSizeMode;
			}
			set {
				base.AutoSizeMode = value;
			}
		}


		/// <summary>
		/// Gets or sets how the control validates when focus changes.
		/// </summary>
		/// <value>The auto validate.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Windows.Forms.AutoValidate AutoValidate {
			get {
				return base.AutoValidate;
			}
			set {
				base.AutoValidate = value;
			}
		}

		/// <summary>
		/// Gets or sets the background color for the control.
		/// </summary>
		/// <value>The color of the back.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Drawing.Color BackColor {
			get {
				return base.BackColor;
			}
			set {
				base.BackColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the image that is displayed on the control.
		/// </summary>
		/// <value>The background image.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Drawing.Image BackgroundImage {
			get {
				return base.BackgroundImage;
			}
			set {
				base.BackgroundImage = value;
			}
		}


		/// <summary>
		/// Gets or sets the layout of the background image.
		/// </summary>
		/// <value>The background image layout.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Windows.Forms.ImageLayout BackgroundImageLayout {
			get {
				return base.BackgroundImageLayout;
			}
			set {
				base.BackgroundImageLayout = value;
			}
		}

		/// <summary>
		/// Gets or sets the border style for the control.
		/// </summary>
		/// <value>The border style.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Windows.Forms.BorderStyle BorderStyle {
			get {
				return base.BorderStyle;
			}
			set {
				base.BorderStyle = value;
			}
		}

		/// <summary>
		/// Gets or sets the cursor that is displayed when the mouse pointer is over the control.
		/// </summary>
		/// <value>The cursor.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Windows.Forms.Cursor Cursor {
			get {
				return base.Cursor;
			}
			set {
				base.Cursor = value;
			}
		}

		/// <summary>
		/// Gets the font .
		/// </summary>
		/// <value>The font.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Drawing.Font Font {
			get {
				return base.Font;
			}
			set {
				base.Font = value;
			}
		}

		/// <summary>
		/// Gets or sets the foreground color for the control (usually the color of displayed text, but not necessarily).
		/// </summary>
		/// <value>The color of the fore.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Drawing.Color ForeColor {
			get {
				return base.ForeColor;
			}
			set {
				base.ForeColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the padding.
		/// </summary>
		/// <value>The padding.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Windows.Forms.Padding Padding {
			get {
				return base.Padding;
			}
			set {
				base.Padding = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [use wait cursor].
		/// </summary>
		/// <value><c>true</c> if [use wait cursor]; otherwise, <c>false</c>.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new bool UseWaitCursor {
			get {
				return base.UseWaitCursor;
			}
			set {
				base.UseWaitCursor = value;
			}
		}

		/// <summary>
		/// Controls the checked changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void Control_CheckedChanged (object sender, EventArgs e) {
			// Also wired to Load, so the caption is set from the initial state before first
			// display and the designer placeholder text is replaced.
			m_corecontrollabel.Text = this.m_checkbox.Checked ? this.TextChecked : this.TextUnChecked;
		}

		/// <summary>
		/// Handles the Click event of the Control control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private void Control_Click (object sender, EventArgs e) {
			if(sender == m_checkbox) {
				// With its default AutoCheck, the checkbox has already flipped itself before
				// raising Click. This flip undoes that. OnClick below then raises this control's
				// Click, whose handler flips once more. The result is one net change, the same as
				// a click on the caption.
				m_checkbox.Checked = !m_checkbox.Checked;
			}
			// Forwards clicks from the inner checkbox and the caption as this control's own Click.
			// That both flips the state and reaches outside handlers such as the list's.
			OnClick(e);
		}

		/// <summary>
		/// Handles the Click event of the CoreControlToggle control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private void CoreControlToggle_Click (object sender, EventArgs e) {
			// Handlers added after this one, like the list's, run later and so see the new state.
			m_checkbox.Checked = !m_checkbox.Checked;
		}

		/// <summary>
		/// Updates the colors.
		/// </summary>
		private void UpdateColors () {
			this.SuspendLayout();
			// Wrapped in Suspend/Resume so the change lays out once; ResumeLayout(true) performs
			// the pending layout immediately.
			this.BackColor = Color.Transparent;
			this.ResumeLayout(true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose (bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent () {
			this.m_checkbox = new drvletcore.CoreControlToggle.UcCheckBox();
			this.m_corecontrollabel = new drvletcore.CoreControlLabel();
			this.m_tablelayoutpanel = new System.Windows.Forms.TableLayoutPanel();
			this.m_tablelayoutpanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_checkbox
			// 
			this.m_checkbox.BackColor = System.Drawing.Color.Transparent;
			this.m_checkbox.Location = new System.Drawing.Point(0, 0);
			this.m_checkbox.Margin = new System.Windows.Forms.Padding(0);
			// Height 26 with zero padding gives OnPaint a pill diameter of 26 - 2 * 2 = 22.
			this.m_checkbox.MinimumSize = new System.Drawing.Size(0, 26);
			this.m_checkbox.Name = "m_checkbox";
			this.m_checkbox.Size = new System.Drawing.Size(50, 26);
			this.m_checkbox.TabIndex = 0;
			this.m_checkbox.UseVisualStyleBackColor = false;
			this.m_checkbox.CheckedChanged += new System.EventHandler(this.Control_CheckedChanged);
			this.m_checkbox.Click += new System.EventHandler(this.Control_Click);
			// 
			// m_corecontrollabel
			// 
			this.m_corecontrollabel.AutoSize = true;
			this.m_corecontrollabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_corecontrollabel.Location = new System.Drawing.Point(54, 0);
			this.m_corecontrollabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_corecontrollabel.Name = "m_corecontrollabel";
			this.m_corecontrollabel.Size = new System.Drawing.Size(256, 26);
			this.m_corecontrollabel.TabIndex = 1;
			// Placeholder only; replaced on Load by TextChecked or TextUnChecked.
			this.m_corecontrollabel.Text = "label1 this is a very long test for wrap";
			this.m_corecontrollabel.Click += new System.EventHandler(this.Control_Click);
			// 
			// m_tablelayoutpanel
			// 
			this.m_tablelayoutpanel.AutoSize = true;
			this.m_tablelayoutpanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			// Two auto-sized columns in one row: switch in column 0, caption in column 1.
			this.m_tablelayoutpanel.ColumnCount = 2;
			this.m_tablelayoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tablelayoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tablelayoutpanel.Controls.Add(this.m_checkbox, 0, 0);
			this.m_tablelayoutpanel.Controls.Add(this.m_corecontrollabel, 1, 0);
			this.m_tablelayoutpanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_tablelayoutpanel.Location = new System.Drawing.Point(0, 0);
			this.m_tablelayoutpanel.Margin = new System.Windows.Forms.Padding(0);
			this.m_tablelayoutpanel.Name = "m_tablelayoutpanel";
			this.m_tablelayoutpanel.RowCount = 1;
			this.m_tablelayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayoutpanel.Size = new System.Drawing.Size(314, 26);
			this.m_tablelayoutpanel.TabIndex = 2;
			// 
			// CoreControlToggle
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.m_tablelayoutpanel);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "CoreControlToggle";
			this.Size = new System.Drawing.Size(314, 26);
			// Reuses the checked-changed handler so the caption matches the initial state.
			this.Load += new System.EventHandler(this.Control_CheckedChanged);
			// Clicks on the control's own surface flip the state here, and so do those forwarded
			// by Control_Click.
			this.Click += new System.EventHandler(this.CoreControlToggle_Click);
			this.m_tablelayoutpanel.ResumeLayout(false);
			this.m_tablelayoutpanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.ComponentModel.IContainer components;
		private UcCheckBox m_checkbox;
		private CoreControlLabel m_corecontrollabel;
		private TableLayoutPanel m_tablelayoutpanel;

		/// <summary>
		/// Shared by every instance for the life of the process. Paint code must not dispose them,
		/// unlike the pen and brush it creates per call.
		/// </summary>
		private static readonly Color m_colorInnerAndOuterEdgeDisabled = BrandingColors.DisabledBackground;
		private static readonly Brush m_brushInnerCheckedDisabled = new SolidBrush(BrandingColors.DisabledBackground);
		private static readonly Brush m_brushInnerCheckedEnabled = new SolidBrush(BrandingColors.DarkTealOpposite);
		private static readonly Brush m_brushOuterCheckedEnabled = new SolidBrush(BrandingColors.DarkTeal);
		private static readonly Brush m_brushOuterCheckedDisabled = new SolidBrush(BrandingColors.DisabledTextOnDisabledBackground);

		private class UcCheckBox :CheckBox {
			public UcCheckBox () {
				// UserPaint hands all drawing to OnPaint instead of the system checkbox.
				// AllPaintingInWmPaint skips the separate erase step, so OnPaint must draw its own
				// background.
				this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint , true);
			}

			/// <summary>Raises the <see cref="E:System.Windows.Forms.CheckBox.Paint" /> event.</summary>
			/// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs" /> that contains the event data.</param>
			protected override void OnPaint (PaintEventArgs e) {
				// No erase pass runs before this method, so the background is painted here before
				// the pill.
				this.OnPaintBackground(e);
				// Worked sizes for Height 26 and zero Padding: paddingRadio and paddingOuterRadio
				// are 1, and both inner paddings are 2 + 2 + 1 = 5.
				int padding = 2;
				int paddingRadio = padding - 1;
				int paddingOuterRadio = padding - 1;
				int innerRadioPadding = padding + 2 + paddingRadio;
				int innerOuterRadioPadding = padding + 2 + paddingOuterRadio;

				// Example: 26 - 0 - 4 = 22.
				var diameterMax = this.Height - (this.Padding.Top + this.Padding.Bottom) - padding * 2;

				if(diameterMax > 222) {
					paddingRadio += ((diameterMax - 22)/2);
					innerRadioPadding += ((diameterMax - 22)/2);
					diameterMax = 22;
				}

				// The knob is inset by 4 on each side: 22 - 8 = 14.
				int innerCircleDiameter = diameterMax - (padding + 2) * 2;

				GraphicsPath borderPath = new GraphicsPath();
				try {
					// Left half-circle of the pill, sweeping from 90 to 270 degrees, placed at (1,
					// 1) for the example sizes.
					borderPath.AddArc(
						Padding.Left + paddingOuterRadio,
						Padding.Top + paddingRadio,
						diameterMax,
						diameterMax,
						90,
						180
					);

					// Right half-circle; for Width 50 it starts at x = 50 - 22 - 0 - 1 - 1 = 26.
					borderPath.AddArc(
						Width - diameterMax - Padding.Right - paddingOuterRadio - 1,
						Padding.Top + paddingRadio,
						diameterMax,
						diameterMax,
						-90,
						180
					);

					// Joins the two arcs with straight top and bottom edges.
					borderPath.CloseFigure();

					// Right-hand knob position, used when checked: x = 50 - 14 - 5 - 0 - 1 = 30, y
					// = 5.
					int innerCircleX = Width - innerCircleDiameter - innerOuterRadioPadding - Padding.Right - 1;
					int innerCircleY = innerRadioPadding + Padding.Top;

					// Left-hand knob position, used when unchecked: x = 5, y = 5.
					int outerCircleX = innerOuterRadioPadding + Padding.Left;
					int outerCircleY = innerRadioPadding + Padding.Top;

					// For right-to-left layouts the knob sides trade places. Both Y values are
					// equal, so only X really changes.
					if(this.RightToLeft != RightToLeft.No) {
						/// reverse this
						int swap = innerCircleX;
						innerCircleX = outerCircleX;
						outerCircleX = swap;

						swap = innerCircleY;
						innerCircleY = outerCircleY;
						outerCircleY = swap;
					}

					e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

					// Checked draws a filled pill with the knob on the right; unchecked draws an
					// outlined pill with the knob on the left. The sides are reversed for
					// right-to-left.
					if(this.Checked) {
						Brush outsideBrush = Enabled ? m_brushOuterCheckedEnabled : m_brushOuterCheckedDisabled;
						Brush insideBrush = Enabled ? m_brushInnerCheckedEnabled : m_brushInnerCheckedDisabled;


						e.Graphics.FillPath(outsideBrush , borderPath);
						e.Graphics.FillEllipse(insideBrush , innerCircleX , innerCircleY , innerCircleDiameter , innerCircleDiameter);

					} else {
						// Unchecked uses ForeColor, so an enabled switch follows the parent's text
						// color.
						Color tintColor = Enabled ? this.ForeColor : m_colorInnerAndOuterEdgeDisabled;

						e.Graphics.FillPath(Brushes.Transparent , borderPath);
						// The pen width equals padding, 2 pixels, centred on the path.
						using(Pen borderPen = new Pen(tintColor , padding)) {
							e.Graphics.DrawPath(borderPen , borderPath);
						}
						using(Brush tintBrush = new SolidBrush(tintColor)) {
							e.Graphics.FillEllipse(tintBrush , outerCircleX , outerCircleY , innerCircleDiameter , innerCircleDiameter);
						}
					}
				} finally {
					// Runs even if drawing throws, so the path is released on every paint.
					if(borderPath != null) {
						((IDisposable)borderPath).Dispose();
					}
				}
			}
		}
	}
}

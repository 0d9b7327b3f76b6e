using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace drvletcore {
	/// <summary>
	/// Layout the CoreControlToggle in a list
	/// </summary>
	public class CoreControlToggleList :UserControl {
		/// <summary>
		/// Constructor
		/// </summary>
		public CoreControlToggleList () {
			InitializeComponent();
		}

		/// <summary>
		/// Click delegate
		/// </summary>
		/// <param name="a_corecontroltoggle"></param>
		public delegate void ClickDelegate (CoreControlToggle a_corecontroltoggle);

		/// <summary>
		/// Fill the items in one time
		/// </summary>
		/// <param name="a_lcorecontroltoggle"></param>
		/// <param name="a_clickdelegate"></param>
		public void Fill (List<CoreControlToggle> a_lcorecontroltoggle , ClickDelegate a_clickdelegate = null) {
			// Stored before adding items so later clicks and CheckAll use this callback; null
			// turns notification off.
			m_clickdelegate = a_clickdelegate;
			// clear
			Clear();
			// fill
			foreach(CoreControlToggle corecontroltoggle in a_lcorecontroltoggle) {
				// Fill replaces the whole content. A repeated toggle in the input is added only
				// once, because AddItem rejects it.
				AddItem(corecontroltoggle);
			}
		}

		/// <summary>
		/// Check all items, e.g. to simulate a reset
		/// </summary>
		/// <param name="a_blNotify"></param>
		public void CheckAll (bool a_blNotify = true) {
			foreach(CoreControlToggle corecontroltoggle in m_lcorecontroltoggle) {
				// Only unchecked items change and are reported. The baseline from Fill is
				// untouched, so GetChanges lists these items afterwards.
				if(!corecontroltoggle.Checked) {
					corecontroltoggle.Checked = true;
					if(a_blNotify) {
						// The callback sees Checked already set to true.
						m_clickdelegate?.Invoke(corecontroltoggle);
					}
				}
			}
		}

		/// <summary>
		/// Get a list with all changes
		/// </summary>
		/// <returns></returns>
		public List<CoreControlToggle> GetChanges () {
			List<CoreControlToggle> lCoreControltoogleChanges = new List<CoreControlToggle>();
			for(int i = 0; i < m_lcorecontroltoggle.Count; i++) {
				// m_lblCheckedOrig is index-aligned with m_lcorecontroltoggle and holds each state
				// as added. Example: an item loaded unchecked and clicked once is listed; clicked
				// twice, it is not.
				if(m_lcorecontroltoggle[i].Checked != m_lblCheckedOrig[i]) {
					lCoreControltoogleChanges.Add(m_lcorecontroltoggle[i]);
				}
			}
			return (lCoreControltoogleChanges);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		private void Clear () {
			Oslib.LogDebug("clearing list");
			while(m_lcorecontroltoggle.Count > 0) {
				// Removing from the end means no later rows need shifting in RemoveItem.
				RemoveItem(m_lcorecontroltoggle[m_lcorecontroltoggle.Count-1]);
			}
			m_lcorecontroltoggle.Clear();
			// RemoveItem leaves the baseline list alone, so it is reset here to stay aligned with
			// the item list.
			m_lblCheckedOrig.Clear();
		}

		/// <summary>
		/// Adds the item.
		/// </summary>
		/// <param name="a_corecontroltoggle">The core control label.</param>
		/// <returns>false if it already exists</returns>
		private bool AddItem (CoreControlToggle a_corecontroltoggle) {
			// On the first item, drops the designer's single placeholder row. It also reserves a
			// right margin the width of a vertical scroll bar for the bar shown by AutoScroll.
			if(m_lcorecontroltoggle.Count <= 0) {
				/// clear row items
				m_tablelayoutpanel.RowStyles.Clear();
				m_tablelayoutpanel.RowCount = 0;
				m_tablelayoutpanel.Margin = new Padding(
							0 ,
							0 ,
							System.Windows.Forms.SystemInformation.VerticalScrollBarWidth ,
							0
				);
			}

			// A toggle already in the list is neither re-added nor re-subscribed, so its click is
			// reported once.
			if(m_lcorecontroltoggle.Contains(a_corecontroltoggle)) {
				return(false);
			}
			// Subscribed after the toggle's own Click handler, so the callback sees the flipped
			// state.
			a_corecontroltoggle.Click += Control_Click;
			// Fill stretches each toggle to the column width.
			a_corecontroltoggle.Dock = DockStyle.Fill;
			// make space for next row
			m_tablelayoutpanel.RowCount++;
			m_tablelayoutpanel.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.AutoSize));
			// add newly control
			m_tablelayoutpanel.Controls.Add(a_corecontroltoggle , 0 , m_tablelayoutpanel.RowCount - 1);
			m_lcorecontroltoggle.Add(a_corecontroltoggle);
			// The state at add time becomes the baseline for GetChanges.
			m_lblCheckedOrig.Add(a_corecontroltoggle.Checked);
			return(true);
		}

		/// <summary>
		/// Removes the item.
		/// </summary>
		/// <param name="a_corecontroltoggle">The core control label.</param>
		/// <returns>false if it didnt exist</returns>
		private bool RemoveItem (CoreControlToggle a_corecontroltoggle) {
			if(!m_lcorecontroltoggle.Contains(a_corecontroltoggle)) {
				return(false);
			}

			a_corecontroltoggle.Click -= Control_Click;
			int iRowCur = m_tablelayoutpanel.GetRow(a_corecontroltoggle);
			m_tablelayoutpanel.Controls.Remove(a_corecontroltoggle);

			// all the rows after that needs to be moved one row up
			for(int i = 0; i < (m_tablelayoutpanel.RowCount - 1); i++) {
				// After Remove, Controls holds RowCount - 1 entries, one per row, so the loop
				// visits each remaining control once.
				int iRowContols = m_tablelayoutpanel.GetRow(m_tablelayoutpanel.Controls[i]);
				if(iRowContols > iRowCur) {
					// move to next row up
					m_tablelayoutpanel.SetRow(m_tablelayoutpanel.Controls[i] , (iRowContols - 1));
				}
			}
			// Keeps RowStyles aligned with the rows after the shift.
			m_tablelayoutpanel.RowStyles.RemoveAt(iRowCur); // remove one row entry
			m_tablelayoutpanel.RowCount--; // reset cursor

			// m_lblCheckedOrig is not shortened here; Clear resets it.
			m_lcorecontroltoggle.Remove(a_corecontroltoggle);
			return(true);
		}

		/// <summary>
		/// Handles the Click event of the Control control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void Control_Click (object sender , EventArgs e) {
			// Any sender that is not a toggle is ignored.
			if(sender is CoreControlToggle a_corecontroltoggle) {
				m_clickdelegate?.Invoke(a_corecontroltoggle);
			}
		}
		#region Component Designer generated code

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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent () {
			this.m_tablelayoutpanel = new System.Windows.Forms.TableLayoutPanel();
			this.SuspendLayout();
			// 
			// m_tablelayoutpanel
			// 
			this.m_tablelayoutpanel.AutoSize = true;
			this.m_tablelayoutpanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_tablelayoutpanel.ColumnCount = 1;
			this.m_tablelayoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tablelayoutpanel.Location = new System.Drawing.Point(0, 0);
			this.m_tablelayoutpanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.m_tablelayoutpanel.Name = "m_tablelayoutpanel";
			this.m_tablelayoutpanel.RowCount = 1;
			this.m_tablelayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayoutpanel.Size = new System.Drawing.Size(0, 0);
			this.m_tablelayoutpanel.TabIndex = 0;
			// 
			// CoreControlToggleList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			// Scrolling is on here, unlike in the toggle; AddItem reserves room for the vertical
			// bar.
			this.AutoScroll = true;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.m_tablelayoutpanel);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.MinimumSize = new System.Drawing.Size(20, 0);
			this.Name = "CoreControlToggleList";
			this.Size = new System.Drawing.Size(20, 8);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// Members
		/// </summary>
		private System.ComponentModel.IContainer components;
		private TableLayoutPanel m_tablelayoutpanel;
		private List<CoreControlToggle> m_lcorecontroltoggle = new List<CoreControlToggle>();
		private List<bool> m_lblCheckedOrig = new List<bool>();
		private ClickDelegate m_clickdelegate = null;
	}
}

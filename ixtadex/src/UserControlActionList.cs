/*
 * Shows a scrollable one-column table of action rows built from an ActionInfoList, with a bold
 * heading row placed before the first default-type row and before the first non-default row. Fill
 * stores the host callbacks and rebuilds every row. Refresh reuses rows by position, adds or
 * removes rows at the end, gives each row its new ActionInfo and then restores the selection by
 * config key. Keyboard, click and the Selected setter all share one selected index, and every
 * selection change goes through UpdateSelection, which notifies the host. Drag-and-drop and
 * Ctrl+Up/Down only report a move through the move delegate, so the rows change only when the host
 * later calls Fill or Refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ixtadex;

/// <summary>
/// Hosts a vertical list of action rows grouped under a default and a non-default heading row.
/// Selection and moves are reported to the host through the delegates, and the host can veto them.
/// Moves are only reported; this control never reorders its own rows when a move happens.
/// </summary>
public class UserControlActionList : UserControl
{
  /// <summary>
  /// Receives null when the selection is cleared and the host is notified.
  /// </summary>
  public delegate void ClickDelegate(ActionInfo? a_actioninfo);
  /// <summary>
  /// Returning false vetoes a selection made by a mouse click or by the Up/Down keys. The Selected
  /// setter and Refresh do not consult it.
  /// </summary>
  public delegate bool ClickAllowedDelegate(ActionInfo a_actioninfo);
  /// <summary>
  /// Receives the dragged row's action first and the row it was dropped on or swapped with second.
  /// </summary>
  public delegate void MoveDelegate(ActionInfo a_actioninfoFrom, ActionInfo a_actioninfoTo);
  /// <summary>
  /// Consulted only for the row being moved, and only after the default-type check in DragAllowed
  /// has passed.
  /// </summary>
  public delegate bool MoveAllowedDelegate(ActionInfo a_actioninfo);

  /// <summary>
  /// Passed as the file argument of every log call in this class.
  /// </summary>
  private const string SZFILE = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\UserControlActionList.cs";

  /// <summary>
  /// All four delegates are replaced on each Fill. Refresh keeps them.
  /// </summary>
  private ClickDelegate? m_clickdelegate { get; set; } = null;
  private ClickAllowedDelegate? m_clickalloweddelegate { get; set; } = null;
  private MoveDelegate? m_movedelegate { get; set; } = null;
  private MoveAllowedDelegate? m_movealloweddelegate { get; set; } = null;

  /// <summary>
  /// Rows in list order. After Refresh, index ii holds the ActionInfoList item ii. Table row
  /// numbers can be larger because heading rows sit between the rows.
  /// </summary>
  private readonly List<UserControlAction> m_lusercontrolaction = new();
  /// <summary>
  /// Index into m_lusercontrolaction, not a table row; -1 means nothing is selected.
  /// </summary>
  private int m_iSelected = -1;
  /// <summary>
  /// Press position in table client coordinates. Point.Empty means no press is armed for a drag.
  /// </summary>
  private Point m_pointDragFromClient = Point.Empty;
  private Point m_pointDragFromScreen = Point.Empty;
  /// <summary>
  /// Set to a non-empty point while DoDragDrop runs so that mouse moves cannot start a second drag.
  /// DragOver overwrites it with the point of the current drop target.
  /// </summary>
  private Point m_pointDragTo = Point.Empty;
  /// <summary>
  /// Heading panels are created on first use and kept across Clear. They may be detached from the
  /// table while their group is empty.
  /// </summary>
  private TableLayoutPanel? m_tablelayoutpanelNonDefault = null;
  private TableLayoutPanel? m_tablelayoutpanelDefault = null;
  private System.ComponentModel.IContainer? components = null;
  /// <summary>
  /// Single-column table holding the action rows and the heading panels, one control per row.
  /// </summary>
  private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanel;

  //----------------------------------------------------------------------------

  public UserControlActionList()
  {
    // Also hooks the table's DragEnter, DragOver and DragLeave handlers.
    InitializeComponent();
  }

  //----------------------------------------------------------------------------
  #region API

  //----------------------------------------------------------------------------

  public void Fill(ActionInfoList a_actioninfolist, ClickDelegate? a_clickdelegate = null, ClickAllowedDelegate? a_clickalloweddelegate = null, MoveDelegate? a_movedelegate = null, MoveAllowedDelegate? a_movealloweddelegate = null)
  {
    // do not mess with the list if it is null
    if (a_actioninfolist == null)
    {
      // A null list leaves the rows, the selection and the stored delegates unchanged.
      return;
    }

    // store the delegates
    m_clickdelegate = a_clickdelegate;
    // Any delegate left out becomes null. A null allowed-delegate means every selection or move is
    // permitted.
    m_clickalloweddelegate = a_clickalloweddelegate;
    m_movedelegate = a_movedelegate;
    m_movealloweddelegate = a_movealloweddelegate;

    // clear out
    Clear();

    // go through the actions supplied
    foreach (ActionInfo actioninfo in a_actioninfolist)
    {
      // Clear has already removed the old rows and reset the selection without notifying the host,
      // so every row is a new control.
      AddAction(new UserControlAction(actioninfo, false));
    }

    // done
    RefreshSeparator();
  }

  //----------------------------------------------------------------------------

  public bool Refresh(ActionInfoList a_actioninfolist, ActionInfo? a_actioninfoSelect = null, bool a_blDoSelect = true)
  {
    // virtualize details
    string szContext = "refresh list of action controls";
    string szFile = SZFILE;
    int iLine = 126;

    // debug
    drvletcore.Oslib.LogDebug(ref szContext, ref szFile, ref iLine);

    // do not bother with no list
    if (a_actioninfolist == null)
    {
      // just clear
      Clear();

      // done
      return false;
    }

    // figure out what is important
    string szMemoryKey = "";
    // The key to reselect comes from the explicit target first, then from the current selection.
    // When neither exists, the default value is kept.
    if (a_actioninfoSelect != null)
    {
      szMemoryKey = (a_actioninfoSelect.Config.Key ?? ""); // deep copy
    }
    else if (Selected != null)
    {
      // The key is read before the rows are reassigned, because Selected reads the row at
      // m_iSelected and that row's ActionInfo is overwritten below.
      szMemoryKey = (Selected.Config.Key ?? ""); // deep copy
    }

    // check for the same number of rows
    if (a_actioninfolist.Count != Count)
    {
      // remove what is no longer needed
      while (a_actioninfolist.Count < Count)
      {
        // Rows are trimmed from the end. Existing rows are reused by position, not matched by key.
        RemoveAction(m_lusercontrolaction[Count -1]);
      }

      // add what is needed
      while (a_actioninfolist.Count > Count)
      {
        // Count grows with each AddAction, so it always indexes the next missing item. With 3 rows
        // and a list of 5, items 3 and 4 are added.
        ActionInfo? actioninfo = a_actioninfolist[Count];

        // verify
        if (actioninfo == null)
        {
          // A null item clears all rows and returns false without notifying the host.
          string szMessageNoIndex = "programmer error - bad index: " + Count;
          szFile = SZFILE;
          iLine = 163;
          drvletcore.Oslib.LogError(ref szMessageNoIndex, ref szFile, ref iLine);
          Clear();
          return false;
        }

        // fill out the rest of the data
        AddAction(new UserControlAction(actioninfo, false));
      }
    }

    // traverse the actions
    int iAction = -1;
    // The row count now equals the list count, so ii is valid for both.
    for (int ii = 0; ii < m_lusercontrolaction.Count; ii++)
    {
      // make sure we have one
      ActionInfo? actioninfo = a_actioninfolist[ii];
      if (actioninfo == null)
      {
        string szMessageNoAction = "programmer error - action is null at: " + ii;
        szFile = SZFILE;
        iLine = 179;
        drvletcore.Oslib.LogError(ref szMessageNoAction, ref szFile, ref iLine);
        Clear();
        return false;
      }

      // fill
      m_lusercontrolaction[ii].ActionInfo = actioninfo;
      // Each reused row is redrawn with its new action.
      m_lusercontrolaction[ii].UpdateControls();

      // remember this action if it is the right one
      if (String.Equals(actioninfo.Config.Key, szMemoryKey))
      {
        // If several rows share the key, the last matching row wins.
        iAction = ii;
      }
    }

    // handle separators
    RefreshSeparator();

    // update the selected
    if (a_actioninfoSelect == null && iAction < 0)
    {
      // No explicit target and the key was not found, so the old index is kept even if it now
      // holds another action. If 4 was selected and the list shrank to 3 rows, UpdateSelection(4)
      // clears the selection and sends null.
      iAction = m_iSelected; // send notification
    }

    // maybe
    if (a_blDoSelect)
    {
      // Notifies the host even when the same row stays selected. An explicit target that was not
      // found clears the selection.
      UpdateSelection(iAction, true);
    }

    // done
    return true;
  }

  //----------------------------------------------------------------------------

  public void SelectIfNoneSelected(int a_iSelect = 0, bool a_blNotify = true)
  {
    // do not interrupt existing selection
    if (Selected != null)
    {
      // An existing selection is left untouched. Otherwise a_iSelect is applied, and an
      // out-of-range value, such as 0 on an empty list, ends with no selection and a null
      // notification when a_blNotify is set.
      return;
    }

    // update the selection
    UpdateSelection(a_iSelect, a_blNotify);
  }

  //----------------------------------------------------------------------------

  public void SelectionClearOnly()
  {
    // Clears the highlight without calling the click delegate.
    UpdateSelection(-1, false);
  }

  //----------------------------------------------------------------------------

  public ActionInfo? Selected
  {
    get
    {
      // verify
      if (m_iSelected < 0 || m_iSelected >= m_lusercontrolaction.Count)
      {
        // Returns null for -1 and for an index the rows no longer cover.
        return null;
      }

      // done
      return m_lusercontrolaction[m_iSelected].ActionInfo;
    }
    // Matches by Config.Key and takes the first match. A null or unknown value clears the
    // selection. Either way the host is notified and the click-allowed veto is skipped.
    set
    {
      // convert to internal representation
      int iSelect = -1;
      if (value != null)
      {
        for (int ii = 0; ii < m_lusercontrolaction.Count; ii++)
        {
          if (String.Equals(m_lusercontrolaction[ii].ActionInfo.Config.Key, value.Config.Key))
          {
            iSelect = ii;
            break;
          }
        }
      }

      // update the selection
      UpdateSelection(iSelect, true);
    }
  }

  //----------------------------------------------------------------------------

  public ActionInfo? SelectOnDelete
  {
    // Gives the action to select once the current one is deleted. It does not change the selection
    // itself.
    get
    {
      // if nothing is selected, then nothing
      if (Selected == null)
      {
        return null;
      }

      // check details
      if (m_iSelected < 0 || m_iSelected >= m_lusercontrolaction.Count)
      {
        return null;
      }

      // single item - just select nothing
      if (m_lusercontrolaction.Count == 1)
      {
        // Deleting the only row leaves nothing to select.
        return null;
      }

      // if deleting the last item, move selection to the one above
      int iSelect;
      if (m_iSelected == m_lusercontrolaction.Count - 1)
      {
        // With 5 rows and row 4 selected, row 3 is returned.
        iSelect = m_lusercontrolaction.Count - 2;
      }
      // if deleting anything else, maintain the index instead
      else
      {
        // The next row is returned, and it takes the deleted row's index. With row 1 of 5
        // selected, row 2 is returned and becomes index 1.
        iSelect = m_iSelected + 1;
      }

      // done
      return m_lusercontrolaction[iSelect].ActionInfo;
    }
  }

  //----------------------------------------------------------------------------

  protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
  {
    // do not interfere
    switch (keyData)
    {
    // These keys are handled here, before the focused child sees them, and all four return true,
    // so base never receives them, even when nothing is selected.
    case Keys.Up:
    case Keys.Down:
    case Keys.Up | Keys.Control:
    case Keys.Down | Keys.Control:
      {
        // detail
        if (m_iSelected < 0 || m_iSelected >= m_lusercontrolaction.Count)
        {
          return true;
        }

        // maybe simple
        if (keyData == Keys.Up)
        {
          // Plain Up moves one row only if the host allows that row. At the top nothing happens.
          // UpdateSelection notifies by default.
          if (m_iSelected > 0 && (m_clickalloweddelegate == null || m_clickalloweddelegate(m_lusercontrolaction[m_iSelected - 1].ActionInfo)))
          {
            UpdateSelection(m_iSelected - 1);
          }
          return true;
        }
        if (keyData == Keys.Down)
        {
          // Count - 1 is the last row index, so Down stops at the bottom.
          if (m_iSelected < Count - 1 && (m_clickalloweddelegate == null || m_clickalloweddelegate(m_lusercontrolaction[m_iSelected + 1].ActionInfo)))
          {
            UpdateSelection(m_iSelected + 1);
          }
          return true;
        }

        // reorder - detail
        UserControlAction action = m_lusercontrolaction[m_iSelected];
        // Ctrl+Up/Down moves the selected row. Default-type rows can never be moved.
        if (action == null || !DragAllowed(action))
        {
          string szContext = "not allowed to drag action";
          string szFile = SZFILE;
          int iLine = 390;
          drvletcore.Oslib.LogDebug(ref szContext, ref szFile, ref iLine);
          return true;
        }
        // The host may veto moving this particular action.
        if (m_movealloweddelegate != null && !m_movealloweddelegate(action.ActionInfo))
        {
          string szContext = "not allowed to move action";
          string szFile = SZFILE;
          int iLine = 397;
          drvletcore.Oslib.LogDebug(ref szContext, ref szFile, ref iLine);
          return true;
        }

        // get references
        action = m_lusercontrolaction[m_iSelected];

        // work in the appropriate part of the array
        if (keyData == (Keys.Up | Keys.Control))
        {
          // The neighbour becomes the target. MoveAction also refuses a default-type neighbour, so
          // a non-default row directly below default rows cannot move up into them.
          if (m_iSelected > 0)
          {
            UserControlAction actionRef = m_lusercontrolaction[m_iSelected - 1];
            MoveAction(action, actionRef);
          }
        }
        else
        {
          // The selection index is not changed here. Only the move delegate is called.
          if (m_iSelected < m_lusercontrolaction.Count - 1)
          {
            UserControlAction actionRef = m_lusercontrolaction[m_iSelected + 1];
            MoveAction(action, actionRef);
          }
        }

        return true;
      }
    }

    // carry on
    return base.ProcessCmdKey(ref msg, keyData);
  }

  //----------------------------------------------------------------------------
  #endregion

  //----------------------------------------------------------------------------
  #region Internals

  //----------------------------------------------------------------------------

  private int Count
  {
    get
    {
      return m_lusercontrolaction.Count;
    }
  }

  //----------------------------------------------------------------------------

  private void Clear()
  {
    // debug
    string szContext = "clearing list";
    string szFile = SZFILE;
    int iLine = 460;
    drvletcore.Oslib.LogDebug(ref szContext, ref szFile, ref iLine);

    // remove stuff (might keep tabs as reusing prior separator class)
    while (m_lusercontrolaction.Count > 0)
    {
      // Rows are removed from the end so each removal closes its table gap. Heading panels are not
      // removed and stay in the table.
      RemoveAction(m_lusercontrolaction[Count - 1]);
    }
    m_lusercontrolaction.Clear();

    // deselect
    m_iSelected = -1;
  }

  //----------------------------------------------------------------------------

  private bool AddAction(UserControlAction a_usercontrolaction)
  {
    // detail
    if (m_lusercontrolaction.Count <= 0)
    {
      // On the first row the designer's placeholder row style is dropped. The right and bottom
      // margins reserve space for the scroll bars.
      m_tablelayoutpanel.RowStyles.Clear();
      m_tablelayoutpanel.RowCount = 0;
      m_tablelayoutpanel.Margin = new Padding(0, 0, SystemInformation.VerticalScrollBarWidth, SystemInformation.HorizontalScrollBarHeight);
    }

    // prevent duplicates
    if (m_lusercontrolaction.Contains(a_usercontrolaction))
    {
      // The same control instance is rejected. A new control for an equal action is still added.
      return false;
    }

    // listen
    a_usercontrolaction.Click += new EventHandler(Control_Click);
    a_usercontrolaction.MouseDown += new MouseEventHandler(Control_MouseDown);
    a_usercontrolaction.MouseMove += new MouseEventHandler(Control_MouseMove);
    a_usercontrolaction.MouseUp += new MouseEventHandler(Control_MouseUp);

    // add
    a_usercontrolaction.Dock = DockStyle.Fill; // ignore 'fill to width' - need to keep the size from autosize
    // Each row is appended to the last table row, after any heading rows, and takes its own
    // auto-sized row style.
    m_tablelayoutpanel.RowCount++;
    m_tablelayoutpanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
    m_tablelayoutpanel.Controls.Add(a_usercontrolaction, 0, m_tablelayoutpanel.RowCount - 1);
    m_lusercontrolaction.Add(a_usercontrolaction);

    // done
    return true;
  }

  //----------------------------------------------------------------------------

  private void RefreshSeparator()
  {
    // project
    int iRowDef = -1;
    // Finds where each heading sits now. A heading counts as absent when its row or its control
    // index is negative.
    int iIndexDef = -1;
    if (m_tablelayoutpanelDefault != null)
    {
      iRowDef = m_tablelayoutpanel.GetRow(m_tablelayoutpanelDefault);
      iIndexDef = m_tablelayoutpanel.Controls.IndexOf(m_tablelayoutpanelDefault);
      if (iRowDef < 0 || iIndexDef < 0)
      {
        iRowDef = iIndexDef = -1;
      }
    }

    // project
    int iRowNon = -1;
    int iIndexNon = -1;
    if (m_tablelayoutpanelNonDefault != null)
    {
      iRowNon = m_tablelayoutpanel.GetRow(m_tablelayoutpanelNonDefault);
      iIndexNon = m_tablelayoutpanel.Controls.IndexOf(m_tablelayoutpanelNonDefault);
      if (iRowNon < 0 || iIndexNon < 0)
      {
        iRowNon = iIndexNon = -1;
      }
    }

    // figure
    int iRowDefNew = -1;
    int iRowNonNew = -1;
    // Finds the first list index of each group. For D,D,N this gives a default index of 0 and a
    // non-default index of 2.
    for (int ii = 0; ii < m_lusercontrolaction.Count; ii++)
    {
      UserControlAction usercontrolaction = m_lusercontrolaction[ii];

      if (usercontrolaction.ActionInfo.Config.AppConfigType == drvletcore.CfgmgrDataConfig.ConfigType.Default)
      {
        if (iRowDefNew < 0)
        {
          iRowDefNew = ii;
        }
      }
      else if (usercontrolaction.ActionInfo.Config.AppConfigType != drvletcore.CfgmgrDataConfig.ConfigType.Default)
      {
        if (iRowNonNew < 0)
        {
          iRowNonNew = ii;
        }
      }
    }
    // fix for separators - add accordingly
    if (iRowNonNew >= 0 && iRowDefNew >= 0)
    {
      if (iRowNonNew > iRowDefNew)
      {
        iRowNonNew += 1;
      }
      else
      {
        iRowDefNew += 1;
      }
    }

    // remove the separators first to allow for the new ones
    if (iRowNon > iRowDef)
    {
      RefreshSeparatorRemove(iRowNonNew, iRowNon, iIndexNon);
      RefreshSeparatorRemove(iRowDefNew, iRowDef, iIndexDef);
    }
    else
    {
      RefreshSeparatorRemove(iRowDefNew, iRowDef, iIndexDef);
      RefreshSeparatorRemove(iRowNonNew, iRowNon, iIndexNon);
    }

    // add the new ones
    if (iRowDefNew < iRowNonNew)
    {
      RefreshSeparatorAdd(iRowDefNew, iRowDef, true);
      RefreshSeparatorAdd(iRowNonNew, iRowNon, false);
    }
    else // covers the 0 case
    {
      RefreshSeparatorAdd(iRowNonNew, iRowNon, false);
      RefreshSeparatorAdd(iRowDefNew, iRowDef, true);
    }
  }

  //----------------------------------------------------------------------------

  private void RefreshSeparatorAdd(int a_iRowNew, int a_iRowCur, bool a_blDefault)
  {
    // check for a change
    if (a_iRowNew == a_iRowCur)
    {
      // The heading already sits in its target row. A heading that must move is first removed by
      // RefreshSeparatorRemove and then added again here.
      return;
    }

    // do not add if not required
    if (a_iRowNew < 0)
    {
      // A group with no rows gets no heading.
      return;
    }

    // add
    m_tablelayoutpanel.RowCount++;
    // A new row style is inserted at the target row.
    m_tablelayoutpanel.RowStyles.Insert(a_iRowNew, new RowStyle(SizeType.AutoSize));

    // shift down by 1
    for (int ii = 0; ii < m_tablelayoutpanel.RowCount - 1; ii++)
    {
      // Walks Controls up to the old row count, which relies on each table row holding exactly one
      // control. Every control at or below the target row moves down one.
      int iRow = m_tablelayoutpanel.GetRow(m_tablelayoutpanel.Controls[ii]);
      if (iRow >= a_iRowNew)
      {
        m_tablelayoutpanel.SetRow(m_tablelayoutpanel.Controls[ii], iRow + 1);
      }
    }

    // add control
    if (a_blDefault)
    {
      // The heading panel is built only once and is then reused.
      CreatePanelSeparator(ref m_tablelayoutpanelDefault, Resources.Strings.ActionLabelDefault);
      if (m_tablelayoutpanelDefault != null)
      {
        m_tablelayoutpanel.Controls.Add(m_tablelayoutpanelDefault, 0, a_iRowNew);
      }
    }
    else
    {
      CreatePanelSeparator(ref m_tablelayoutpanelNonDefault, Resources.Strings.ActionLabelNonDefault);
      if (m_tablelayoutpanelNonDefault != null)
      {
        m_tablelayoutpanel.Controls.Add(m_tablelayoutpanelNonDefault, 0, a_iRowNew);
      }
    }
  }

  //----------------------------------------------------------------------------

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "<Pending>")]
  private void RefreshSeparatorRemove(int a_iRowNew, int a_iRowCur, int a_iIndexCur)
  {
    // check for a change
    if (a_iRowNew == a_iRowCur)
    {
      // Target row equal to current row means the heading stays where it is.
      return;
    }

    // do not remove if not required
    if (a_iRowCur < 0 || a_iIndexCur < 0)
    {
      // Nothing to remove when the heading is not in the table.
      return;
    }

    // remove
    m_tablelayoutpanel.Controls.RemoveAt(a_iIndexCur);

    // shift up by 1
    for (int ii = 0; ii < m_tablelayoutpanel.RowCount - 1; ii++)
    {
      int iRow = m_tablelayoutpanel.GetRow(m_tablelayoutpanel.Controls[ii]);
      if (iRow > a_iRowCur)
      {
        // Controls below the removed heading move up one row.
        m_tablelayoutpanel.SetRow(m_tablelayoutpanel.Controls[ii], iRow - 1);
      }
    }
    // The heading's row style is then removed and the row count drops by one.
    m_tablelayoutpanel.RowStyles.RemoveAt(a_iRowCur);
    m_tablelayoutpanel.RowCount--;
  }

  //----------------------------------------------------------------------------

  private bool RemoveAction(UserControlAction a_usercontrolaction)
  {
    // not allowed to go away
    if (!m_lusercontrolaction.Contains(a_usercontrolaction))
    {
      // A row not in the list is left alone and false is returned.
      return false;
    }

    // no longer listen
    a_usercontrolaction.Click -= new EventHandler(Control_Click);
    a_usercontrolaction.MouseDown -= new MouseEventHandler(Control_MouseDown);
    a_usercontrolaction.MouseMove -= new MouseEventHandler(Control_MouseMove);
    a_usercontrolaction.MouseUp -= new MouseEventHandler(Control_MouseUp);

    // remove
    int iRow = m_tablelayoutpanel.GetRow(a_usercontrolaction);
    m_tablelayoutpanel.Controls.Remove(a_usercontrolaction);
    for (int ii = 0; ii < m_tablelayoutpanel.RowCount - 1; ii++)
    {
      int iRowTmp = m_tablelayoutpanel.GetRow(m_tablelayoutpanel.Controls[ii]);
      if (iRowTmp > iRow)
      {
        m_tablelayoutpanel.SetRow(m_tablelayoutpanel.Controls[ii], iRowTmp - 1);
      }
    }
    m_tablelayoutpanel.RowStyles.RemoveAt(iRow);
    m_tablelayoutpanel.RowCount--;
    // The table and the list change together, which keeps list order matching row order.
    m_lusercontrolaction.Remove(a_usercontrolaction);

    // done
    return true;
  }

  //----------------------------------------------------------------------------

  private void UpdateSelection(int a_iSelect, bool a_blNotify = true)
  {
    // might not need to do anything
    if (m_iSelected >= 0 && m_iSelected < m_lusercontrolaction.Count)
    {
      // The old row is unhighlighted first, even when the new index is the same.
      m_lusercontrolaction[m_iSelected].Selected = false;
      m_iSelected = -1;
    }

    // might not need to do anything else
    if (a_iSelect >= 0 && a_iSelect < m_lusercontrolaction.Count)
    {
      // The row is highlighted and scrolled into view. The click-allowed veto is not checked here,
      // so callers must check it first.
      m_iSelected = a_iSelect;
      m_lusercontrolaction[m_iSelected].Selected = true;
      ScrollControlIntoView(m_lusercontrolaction[m_iSelected]);

      // notify
      if (a_blNotify)
      {
        m_clickdelegate?.Invoke(m_lusercontrolaction[m_iSelected].ActionInfo);
      }
    }
    else
    {
      // no selection
      m_iSelected = -1;

      // notify
      if (a_blNotify)
      {
        m_clickdelegate?.Invoke(null);
      }
    }
  }

  //----------------------------------------------------------------------------
  #endregion

  //----------------------------------------------------------------------------
  #region Mouse

  //----------------------------------------------------------------------------

  private void Control_Click(object? sender, EventArgs e)
  {
    // a user control can get clicked
    UserControlAction? usercontrolaction = sender as UserControlAction;
    if (usercontrolaction != null)
    {
      // IndexOf returns -1 for a control that is not in the list.
      int iSelected = m_lusercontrolaction.IndexOf(usercontrolaction);
      // Clicking the row that is already selected does nothing, so the host is not notified again.
      if (m_iSelected == iSelected)
      {
        string szContext = "re-selected same action, so ignore the click";
        string szFile = SZFILE;
        int iLine = 834;
        drvletcore.Oslib.LogDebug(ref szContext, ref szFile, ref iLine);
        return;
      }
      // The host can refuse the clicked row, and then the old selection stays.
      if (iSelected >= 0 && iSelected < m_lusercontrolaction.Count && m_clickalloweddelegate != null &&
          !m_clickalloweddelegate(m_lusercontrolaction[iSelected].ActionInfo))
      {
        string szContext = "not allowed to select action";
        string szFile = SZFILE;
        int iLine = 843;
        drvletcore.Oslib.LogDebug(ref szContext, ref szFile, ref iLine);
        return;      
      }
      UpdateSelection(iSelected, true);
    }
  }

  //----------------------------------------------------------------------------

  private void Control_MouseDown(object? sender, MouseEventArgs e)
  {
    // a user control can be dragged
    Control? control = sender as Control;
    if (control != null)
    {
      // Stores the press in screen and table client coordinates. Clearing m_pointDragTo arms a new
      // drag.
      m_pointDragFromScreen = control.PointToScreen(e.Location);
      m_pointDragFromClient = m_tablelayoutpanel.PointToClient(m_pointDragFromScreen);
      m_pointDragTo = Point.Empty;
    }
  }

  //----------------------------------------------------------------------------

  private void Control_MouseUp(object? sender, MouseEventArgs? e)
  {
    // done with the previous position
    m_pointDragFromScreen = Point.Empty;
    m_pointDragFromClient = Point.Empty;
    m_pointDragTo = Point.Empty;
  }

  //----------------------------------------------------------------------------

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "<Pending>")]
  private void Control_MouseMove(object? sender, MouseEventArgs e)
  {
    // a user control can be moved (ie, dragged)
    Control? control = sender as Control;
    if (control == null)
    {
      return;
    }

    // skip if not ready
    if (m_pointDragFromClient == Point.Empty)
    {
      return;
    }

    // wait for ready
    if (m_pointDragTo != Point.Empty)
    {
      return;
    }

    // wait for move
    Point pointDragToScreen = control.PointToScreen(e.Location);
    // Dead zone of half the row height around the press. With a height of 40, the cursor must move
    // at least 20 pixels on either axis before a drag starts.
    int iRange = control.Height / 2;
    if (pointDragToScreen.X > m_pointDragFromScreen.X - iRange && pointDragToScreen.X < m_pointDragFromScreen.X + iRange &&
        pointDragToScreen.Y > m_pointDragFromScreen.Y - iRange && pointDragToScreen.Y < m_pointDragFromScreen.Y + iRange)
    {
      return;
    }

    // proceed
    UserControlAction? usercontrolactionFrom = m_tablelayoutpanel.GetChildAtPoint(m_pointDragFromClient) as UserControlAction;
    if (usercontrolactionFrom == null)
    {
      return;
    }
    if (!DragAllowed(usercontrolactionFrom))
    {
      string szContext = "not allowed to drag action";
      string szFile = SZFILE;
      int iLine = 945;
      drvletcore.Oslib.LogDebug(ref szContext, ref szFile, ref iLine);
      return;
    }
    if (m_movealloweddelegate != null && !m_movealloweddelegate(usercontrolactionFrom.ActionInfo))
    {
      string szContext = "not allowed to move action";
      string szFile = SZFILE;
      int iLine = 952;
      drvletcore.Oslib.LogDebug(ref szContext, ref szFile, ref iLine);
      return;
    }

    // initiate a drag and drop
    m_pointDragTo = m_pointDragFromClient;
    m_tablelayoutpanel.AllowDrop = true;
    usercontrolactionFrom.Dragging = true;
    DragDropEffects dragdropeffects = DoDragDrop(usercontrolactionFrom, DragDropEffects.Move);
    usercontrolactionFrom.Dragging = false;
    m_tablelayoutpanel.AllowDrop = false;

    // bail if nothing happened
    DroppingOn(null, false);
    if (dragdropeffects != DragDropEffects.Move)
    {
      // Anything other than Move means the drop was refused or cancelled.
      Control_MouseUp(null, e);
      return;
    }

    // do the join
    UserControlAction? usercontrolactionTo = m_tablelayoutpanel.GetChildAtPoint(m_pointDragTo) as UserControlAction;
    Control_MouseUp(null, e);
    MoveAction(usercontrolactionFrom, usercontrolactionTo);
  }

  //----------------------------------------------------------------------------

  private void MoveAction(UserControlAction? a_usercontrolactionFrom, UserControlAction? a_usercontrolactionTo)
  {
    // double check
    if (a_usercontrolactionFrom == null || a_usercontrolactionTo == null)
    {
      // A drop between rows or on a heading yields no target.
      return;
    }

    // bail if there is nothing to do
    if (a_usercontrolactionFrom == a_usercontrolactionTo)
    {
      return;
    }

    // bail if not allowed
    if (!DragAllowed(a_usercontrolactionTo))
    {
      // Default-type rows cannot be drop targets.
      return;
    }

    // move
    m_movedelegate?.Invoke(a_usercontrolactionFrom.ActionInfo, a_usercontrolactionTo.ActionInfo);

    // done
    return;
  }

  //----------------------------------------------------------------------------

  private void Control_DragEnter(object? sender, DragEventArgs e)
  {
    // allow the listview to accept the object
    if (e.Data != null && e.Data.GetDataPresent(typeof(UserControlAction)))
    {
      // Only action rows are accepted here. DragOver then checks the row under the cursor.
      e.Effect = DragDropEffects.Move;
    }
    else
    {
      e.Effect = DragDropEffects.None;
    }
  }

  //----------------------------------------------------------------------------

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "<Pending>")]
  private void Control_DragLeave(object? sender, EventArgs e)
  {
    // maintain scrolling when the layout has scrolled beyond the individual actions
    int iRangeDefault = 0;
    // Scrolls while the cursor is outside the visible area during a drag. It polls
    // Control.MousePosition in loops until the cursor returns or the end is reached.
    DroppingOn(null);

    // calculate
    int iScreenPosTop = PointToScreen(new Point(0, 0)).Y;
    int iScreenPosBottom = iScreenPosTop + Height;
    if (HorizontalScroll.Visible)
    {
      // The bottom edge excludes a visible horizontal scroll bar.
      iScreenPosBottom -= SystemInformation.HorizontalScrollBarHeight;
    }

    // project for scrolling
    if (m_tablelayoutpanel.Controls.Count > 0)
    {
      // Scroll speed scales with the first table control's height. If that control is a heading,
      // iRangeDefault stays 0 and each step is a fixed 2.
      UserControlAction? usercontrolaction = m_tablelayoutpanel.Controls[0] as UserControlAction;
      if (usercontrolaction != null && usercontrolaction.Height > iRangeDefault)
      {
        iRangeDefault = usercontrolaction.Height;
      }
    }

    // if the mouse cursor is below the control, keep moving down
    int iIncrement = 2; // double speed over range
    // The scroll value cannot usefully go past Maximum minus LargeChange. That value already shows
    // the last page.
    int iMaximum = VerticalScroll.Maximum - VerticalScroll.LargeChange; // adjust for missing last row
    while (Control.MousePosition.Y >= iScreenPosBottom && VerticalScroll.Value < iMaximum)
    {
      // calculate the maximum increment
      int iMaximumIncrement = iIncrement;
      if (iRangeDefault != 0)
      {
        // With a row height of 30 and the cursor 65 pixels below, the factor is 65 / 30 + 1 = 3,
        // so each step scrolls 6.
        iMaximumIncrement *= ((Control.MousePosition.Y - iScreenPosBottom) / iRangeDefault) + 1;
      }

      // move on
      if (VerticalScroll.Value + iMaximumIncrement >= iMaximum)
      {
        // Clamps at the last page.
        VerticalScroll.Value = iMaximum;
      }
      else
      {
        VerticalScroll.Value += iMaximumIncrement;
      }
      // Repainting and updating the form inside the loop makes each scroll step visible while the
      // loop keeps control.
      Refresh();

      // get it done
      Form? form = FindForm();
      form?.Update();
    }

    // if the mouse cursor is above the control, keep moving up
    while (Control.MousePosition.Y <= iScreenPosTop && VerticalScroll.Value > VerticalScroll.Minimum)
    {
      // calculate the maximum increment
      int iMaximumIncrement = iIncrement;
      if (iRangeDefault != 0)
      {
        // Mirrors the downward case for a cursor above the control.
        iMaximumIncrement *= ((iScreenPosTop - Control.MousePosition.Y) / iRangeDefault) + 1;
      }

      // move on
      if (VerticalScroll.Value - iMaximumIncrement <= VerticalScroll.Minimum)
      {
        // Clamps at the top.
        VerticalScroll.Value = VerticalScroll.Minimum;
      }
      else
      {
        VerticalScroll.Value -= iMaximumIncrement;
      }
      Refresh();

      // get it done
      Form? form = FindForm();
      form?.Update();
    }
  }

  //----------------------------------------------------------------------------

  private void Control_DragOver(object? sender, DragEventArgs e)
  {
    // indicate move is a problem by default
    e.Effect = DragDropEffects.None;
    if (e.Data == null)
    {
      return;
    }

    // only know how to handle user controls
    UserControlAction? usercontrolactionDrag = (UserControlAction?)e.Data.GetData(typeof(UserControlAction));
    // Default-type rows cannot be dragged.
    if (usercontrolactionDrag == null || !DragAllowed(usercontrolactionDrag))
    {
      return;
    }

    // see what is under the cursor
    m_pointDragTo = m_tablelayoutpanel.PointToClient(new Point(e.X, e.Y));
    UserControlAction? usercontrolactionTo = m_tablelayoutpanel.GetChildAtPoint(m_pointDragTo) as UserControlAction;
    // A non-default row under the cursor becomes the highlighted drop target.
    if (usercontrolactionTo != null && DragAllowed(usercontrolactionTo))
    {
      DroppingOn(usercontrolactionTo);
      e.Effect = DragDropEffects.Move;
      return;
    }

    // adjust in an effort to prevent flickering as sometimes cursor will be over nothing
    m_pointDragTo.X = m_tablelayoutpanel.Margin.Left + m_tablelayoutpanel.Padding.Left + usercontrolactionDrag.Width / 2;
    usercontrolactionTo = m_tablelayoutpanel.GetChildAtPoint(m_pointDragTo) as UserControlAction;
    if (usercontrolactionTo != null && DragAllowed(usercontrolactionTo))
    {
      DroppingOn(usercontrolactionTo);
      e.Effect = DragDropEffects.Move;
      return;
    }

    // indicate move is now a problem (shows a circle)
    DroppingOn(null);
    e.Effect = DragDropEffects.None;
  }

  //----------------------------------------------------------------------------

  private static void CreatePanelSeparator(ref TableLayoutPanel? a_tablelayoutpanel, string a_szText)
  {
    // do not create what already exists
    if (a_tablelayoutpanel != null)
    {
      // The ref field is filled only when it is still null.
      return;
    }

    // create
    a_tablelayoutpanel = new TableLayoutPanel
    {
      AutoSize = true,
      AutoSizeMode = AutoSizeMode.GrowAndShrink,
      BackColor = Color.Transparent,
      Dock = DockStyle.Fill,
      Location = new Point(0, 0),
      Margin = new Padding(0),
      Name = "panel",
      Padding = new Padding(4, 8, 4, 8)
    };
    // The panel has one auto-sized row holding a bold label.
    a_tablelayoutpanel.RowStyles.Clear();
    a_tablelayoutpanel.RowCount = 0;
    Label label = new()
    {
      AutoSize = true,
      Text = a_szText,
      Location = new Point(0, 0),
      Margin = new Padding(0),
      Name = "label"
    };
    // Derives a bold font from the label's current font.
    label.Font = new Font(label.Font, FontStyle.Bold);
    a_tablelayoutpanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
    a_tablelayoutpanel.RowCount++;
    a_tablelayoutpanel.Controls.Add(label, 0, a_tablelayoutpanel.RowCount - 1);
  }

  //----------------------------------------------------------------------------

  private static bool DragAllowed(UserControlAction a_usercontrolaction)
  {
    // never allow moving the default
    if (a_usercontrolaction.ActionInfo.Config.AppConfigType == drvletcore.CfgmgrDataConfig.ConfigType.Default)
    {
      // Default-type rows are neither drag sources nor drop targets.
      return false;
    }

    // allowed
    return true;
  }

  //----------------------------------------------------------------------------

  private void DroppingOn(UserControlAction? a_usercontrolactionDroppingOn, bool a_blLeaveDraggingAlone = true)
  {
    // Highlights only the given row, or no row for null. By default rows flagged as Dragging are
    // skipped.
    for (int ii = 0; ii < m_tablelayoutpanel.Controls.Count; ii++)
    {
      UserControlAction? usercontrolaction = m_tablelayoutpanel.Controls[ii] as UserControlAction;
      if (usercontrolaction != null && !(usercontrolaction.Dragging && a_blLeaveDraggingAlone))
      {
        if (usercontrolaction == a_usercontrolactionDroppingOn)
        {
          usercontrolaction.DroppingOn = true;
        }
        else
        {
          usercontrolaction.DroppingOn = false;
        }
      }
    }
  }

  //----------------------------------------------------------------------------
  #endregion

  //----------------------------------------------------------------------------
  #region Component Designer

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
  protected override void Dispose(bool disposing)
  {
    if (disposing && (components != null))
    {
      components.Dispose();
      // Heading panels can be detached from the table when a group is empty, so they are disposed
      // here and not only through the table's controls.
      m_tablelayoutpanelNonDefault?.Dispose();
      m_tablelayoutpanelDefault?.Dispose();
    }
    base.Dispose(disposing);
  }

  //----------------------------------------------------------------------------

  #region Buildable Windows Form Editor Code

  private void InitializeComponent()
  {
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
    this.m_tablelayoutpanel.Margin = new System.Windows.Forms.Padding(0, 0, 20, 24);
    this.m_tablelayoutpanel.Name = "m_tablelayoutpanel";
    this.m_tablelayoutpanel.RowCount = 1;
    this.m_tablelayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
    this.m_tablelayoutpanel.Size = new System.Drawing.Size(0, 0);
    this.m_tablelayoutpanel.TabIndex = 0;
    this.m_tablelayoutpanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.Control_DragEnter);
    this.m_tablelayoutpanel.DragOver += new System.Windows.Forms.DragEventHandler(this.Control_DragOver);
    this.m_tablelayoutpanel.DragLeave += new System.EventHandler(this.Control_DragLeave);
    // 
    // UserControlActionList
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.AutoScroll = true;
    this.AutoSize = true;
    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
    this.BackColor = System.Drawing.Color.Transparent;
    this.Controls.Add(this.m_tablelayoutpanel);
    this.Margin = new System.Windows.Forms.Padding(0);
    this.MaximumSize = new System.Drawing.Size(500, 0);
    this.MinimumSize = new System.Drawing.Size(200, 0);
    this.Name = "UserControlActionList";
    this.Size = new System.Drawing.Size(200, 24);
    this.ResumeLayout(false);
    this.PerformLayout();

  }

  #endregion
  #endregion
}

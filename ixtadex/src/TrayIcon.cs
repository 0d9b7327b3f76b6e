using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using drvletcore;
using MessageBox = drvletcore.MessageBox;

namespace ixtadex
{
	public class TrayIcon : IDisposable
	{
		// ************************************************ fields

		private bool m_blAnyConnected;

		// when this is called we don't just refresh the connection icon of one scanner, we have to regenerate the whole menu
		private bool m_blReloadAllScanners;

		// we can regenerate one scanner in the menu
		private bool m_blReloadOneScanner;

		private readonly NotifyIcon m_notifyicon = new NotifyIcon();

		/// <summary>
		/// Guards menu rebuilds against scanner plug callbacks that arrive on other threads.
		/// </summary>
		private readonly object m_objectLockMenu = new object();

		/// <summary>
		/// Only one dialog at a time; while this is non-null, clicks refocus it instead of opening
		/// another.
		/// </summary>
		private Form m_form;

		private String m_szFormMenuName = "";

		// when a form is active, we store its model dir. this is because when a device config change comes in we need to know which menu scanner has the focus
		private String m_szModelDirForm;

		// ************************************************ constructors

		public TrayIcon()
		{
			String szModelDir = "@self";
			String szModelNumber = "dsidentity";
			String szKey = "ForceSleepRestart";
			String szValue = "0";
			// The sleep restart hook is added only when the ini value is exactly "1"; the default
			// "0" leaves it off.
			if (Oslib.CfgGetIni(szModelDir, szModelNumber, ref szKey, ref szValue) == "1")
			{
				Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
			}
		}

		// ************************************************ properties

		// ************************************************ methods

		// call after the drvlets are open etc.
		public bool Fill(out bool a_blError)
		{
			m_blFilling = true;
			// Starts as true so that every early return reports an error unless it clears this. A
			// false return with a_blError false means no scanner needs the app.
			a_blError = true;

			// now do the tray part
			m_notifyicon.Text = ixtadex.Resources.Strings.Title;
			// true is the same argument RefreshIcon passes when no scanner is connected;
			// ContextMenuFill corrects it after enumeration.
			m_notifyicon.Icon = Program.GetTrayIcon(true);
			m_notifyicon.MouseClick += Notifyicon_MouseClick;
			m_notifyicon.MouseDoubleClick += Notifyicon_MouseClick;

			// open the context menu after the forms are updated
			lock (m_objectLockMenu)
			{
				// redo fill if a plug of a scanner happens during the init phase
				m_blFillingNeedsRedo = true;
				// Repeats the whole init and fill for as long as ScannerOnlineChanged sets the
				// redo flag while a fill is running, so a scanner plugged in during startup is not
				// lost.
				while (m_blFillingNeedsRedo)
				{
					m_blFillingNeedsRedo = false;
					Log.Debug("Fill - initializing");
					int iStatus = CfgmgrCore.Init(ScannerOnlineChanged, true);
					// we were unable to connect to the service - return, but do not exit the app (usually)
					if (iStatus < 0)  // fatal enumeration error
					{
						m_blFilling = false;
						return false;
					}
					if (iStatus == 0) // we don't need to exit the menu process
					{
						Log.Info("***no scanners need us, so do not run***");
						a_blError = false;

						m_blFilling = false;
						return false;
					}

					CfgmgrCore.ScannerConfigInstall();

					// ok, we have a configmgr service and a OS connection
					ContextMenuFill();
				}
			}

			// The icon only appears after a fill that succeeded.
			m_notifyicon.Visible = true;

			// this stops the ghost of the tray icon from sticking around after a reboot
			FormUtils.RefreshTrayArea();

			// done filling
			m_blFilling = false;
			return true;
		}

		private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
		{
			if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
			{
				Log.Debug("request to suspend detected...");
				// Restarts without prompting when the system suspends.
				MenuActionRestart(false);
			}
		}

		public void RefreshIcon()
		{
			m_notifyicon.Icon = Program.GetTrayIcon(!m_blAnyConnected);
		}

		public bool ShowConfig(String a_szName)
		{
			if (String.IsNullOrEmpty(a_szName))
			{
				Log.Error("no menu/scanner modeldir");
				return false;
			}

			if (m_notifyicon.ContextMenuStrip == null)
			{
				Log.Error("no menus/scanners loaded");
				return false;
			}

			// find the menu item and act as if it was clicked
			ToolStripMenuItem toolstripmenuitem = FindMenuItem(a_szName, m_notifyicon.ContextMenuStrip.Items);
			if (toolstripmenuitem != null)
			{
				Log.Debug("found scanner/menu " + a_szName);
				MenuScanner_Clicked(toolstripmenuitem, EventArgs.Empty);
				return true;
			}

			// oops, not found!
			Log.Error("menu/scanner " + a_szName + " not found");
			return false;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Order matters: the icon is hidden first, then the form and scanner data are closed
		/// before CfgmgrCore, and the tray icon is disposed last.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// hide notify icon
				m_notifyicon.Visible = false;

				// there might have been a FormAbout?
				m_form?.Dispose();

				// do this now
				CloseScannerInfo();

				CfgmgrCore.Close();

				// destroy the tray icon in the end
				m_notifyicon.Dispose();
			}
		}

		// ************************************************ event handlers

		private void Notifyicon_MouseClick(Object sender, MouseEventArgs e)
		{
			CheckRefresh();

			// ContextMenuStrip.Show() (via the parent classes) will focus another app window (but allow the context menu to remain);
			// since we don't do selections on the Context menu, we don't have to call .Show(), and the parent will handle things automatically
			if (e.Button == MouseButtons.Left)
			{
				// Left clicks open the menu through NotifyIcon's non-public ShowContextMenu, found
				// by reflection; if that method is not found, the null-conditional call makes the
				// click do nothing. Right clicks already open the menu without this.
				m_notifyicon.GetType().GetMethod("ShowContextMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(m_notifyicon, null);
			}
		}

		// one of the menu items was clicked
		private void MenuScanner_Clicked(Object sender, EventArgs e)
		{
			// Shared handler for scanner items and the fixed settings items; the item Name selects
			// the action.
			ToolStripMenuItem toolstripmenuitem = sender as ToolStripMenuItem;
			if (toolstripmenuitem == null)
			{
				Log.Error("programmer error: was not a menutiem");
				return;
			}
			Log.Debug("menu clicked: " + toolstripmenuitem.Name);

			// we're already showing a form, so refocus it
			if (m_form != null)
			{
				Log.Debug("form already being shown");

				// bring window to front (this puts the window above all other topmost windows).
				bool blTopMost = m_form.TopMost;
				// Setting TopMost to true and back raises the window above other topmost windows
				// while keeping its own TopMost setting.
				m_form.TopMost = true;
				m_form.TopMost = blTopMost;
				m_form.BringToFront();
				m_form.Activate();
				m_form.Focus();
				return;
			}

			if (toolstripmenuitem.Name == null)
			{
				Log.Error("programmer error: toolstripmenuitem.Name is null");
				return;
			}

			bool blNoHistory = false;
			// A trailing space in the text is the read-only identity marker added by
			// ContextMenuScannerReplace, and it opens FormMain with blNoHistory set.
			if (!String.IsNullOrEmpty(toolstripmenuitem.Text) && toolstripmenuitem.Text.EndsWith(' '))
				blNoHistory = true;

			// disable any menus while one is on-screen
			MenuEnable(false, toolstripmenuitem.Name);

			// do this now
			CloseScannerInfo();
			m_szModelDirForm = null;

			// should we pretend to refresh the model now
			bool blPretendModelChanged = false;
			bool blReloadLists = false;
			switch (toolstripmenuitem.Name)
			{
				case "import":
				{
					m_form = new FormImport();
					blReloadLists = true;
					break;
				}
				case "export":
				{
					m_form = new FormExport();
					break;
				}
				case "admin":
				{
					m_form = new FormAdmin();
					blReloadLists = true;
					break;
				}
				case "diag":
				{
					m_form = new FormDiag();
					blPretendModelChanged = true;
					break;
				}
				case "about":
				{
					m_form = new FormAbout();
					break;
				}
				case "restart":
				{
					// A cancelled or failed restart or exit re-enables the menu that was disabled
					// above.
					if (!MenuActionRestart())
						MenuEnable(true);
					return;
				}
				case "exit":
				{
					if (!MenuActionExit())
						MenuEnable(true);
					return;
				}
				default:
				{
					CfgmgrCoreModel cfgmgrcoremodelForm = CfgmgrCore.ScannerFill(toolstripmenuitem.Name);
					if (cfgmgrcoremodelForm == null)
					{
						MessageBox.ShowErrorUi(String.Format(ixtadex.Resources.Strings.MenuErrorScanner, toolstripmenuitem.Name));
						MenuEnable(true);
						return;
					}
					// Holds its own string built from the model's ModelDir; a non-null value also
					// marks a scanner form as open for CloseScannerInfo and CheckRefresh.
					m_szModelDirForm = (cfgmgrcoremodelForm.ModelDir ?? "");
					m_form = new FormMain(cfgmgrcoremodelForm, ConfigChanged, blNoHistory);
					break;
				}
			}

			if (m_form != null)
			{
				Log.Debug("menu show: " + toolstripmenuitem.Name);
				m_szFormMenuName = toolstripmenuitem.Name;
				// A Retry result returns before the icon refresh, menu refresh, scanner close and
				// MenuEnable(true).
				bool blHide = (m_form.ShowDialog() == DialogResult.Retry);
				m_szFormMenuName = "";
				m_form.Dispose();
				m_form = null;
				if (blHide)
					return;

				// update icons if they changed because of global settings
				if (blPretendModelChanged)
					RefreshIcon();

				// show any changes following dialog close
				CheckRefresh(blReloadLists);

				// close our File streams
				CloseScannerInfo();
			}
			MenuEnable(true);
		}

		/// <summary>
		/// Depth-first: submenus are searched before their parent's own name, and the first match
		/// wins.
		/// </summary>
		private static ToolStripMenuItem FindMenuItem(String a_szName, ToolStripItemCollection a_toolstripitemcollection)
		{
			for (int i = 0; i < a_toolstripitemcollection.Count; i++)
			{
				ToolStripMenuItem toolstripmenuitem = a_toolstripitemcollection[i] as ToolStripMenuItem;
				if (toolstripmenuitem != null)
				{
					// scan recursively
					if (toolstripmenuitem.DropDownItems.Count > 0)
					{
						ToolStripMenuItem toolstripmenuitemFind = FindMenuItem(a_szName, toolstripmenuitem.DropDownItems);
						if (toolstripmenuitemFind != null)
							return toolstripmenuitemFind;
					}

					// found something?
					if (String.Equals(toolstripmenuitem.Name, a_szName))
					{
						Log.Debug("found menu/scanner " + a_szName);
						return toolstripmenuitem;
					}
				}
			}

			Log.Debug("menu/scanner " + a_szName + " not found");
			return null;
		}

		private void MenuEnable(bool a_blEnable, String a_szMenuName = "", ToolStripItemCollection a_toolstripitemcollection = null)
		{
			if (a_toolstripitemcollection == null)
				a_toolstripitemcollection = m_notifyicon.ContextMenuStrip?.Items;

			if (a_toolstripitemcollection == null)
			{
				Log.Debug("programmer error - m_notifyicon.ContextMenuStrip is null");
				return;
			}

			for (int i = 0; i < a_toolstripitemcollection.Count; i++)
			{
				ToolStripMenuItem toolstripmenuitem = a_toolstripitemcollection[i] as ToolStripMenuItem;

				// scan recursively
				if (toolstripmenuitem != null && toolstripmenuitem.DropDownItems.Count > 0)
				{
					// Parent items stay enabled so their submenus can still be reached; only the
					// leaf items are disabled.
					a_toolstripitemcollection[i].Enabled = true;
					MenuEnable(a_blEnable, a_szMenuName, toolstripmenuitem.DropDownItems);
					continue;
				}

				// enable all or disable all except the one we want enabled
				if (a_blEnable)
				{
					a_toolstripitemcollection[i].Enabled = true;
				}
				else
				{
					// When disabling, only the item whose Name matches a_szMenuName stays enabled,
					// so clicking it refocuses the open form.
					a_toolstripitemcollection[i].Enabled = String.Equals(a_szMenuName, a_toolstripitemcollection[i].Name);
				}
			}
		}

		private void CloseScannerInfo()
		{
			if (m_szModelDirForm != null)
			{
				Log.Debug("unload drvlets and configs");
				m_szModelDirForm = null;
				CfgmgrCore.ScannerClose();
			}
		}

		private static bool MenuActionRestart(bool a_blPromptUser = true)
		{
			// launch a new version of ourselves
			Log.Debug("tray - asking to restart");
			if (a_blPromptUser)
			{
				String szMessage = String.Format(ixtadex.Resources.Strings.MenuRestartPrompt, ixtadex.Resources.Strings.Title);
				if (DialogResult.Yes != MessageBox.ShowYesNo(szMessage))
				{
					Log.Debug("tray - user changed their mind");
					return false;
				}
			}

			// exit this instance
			Log.Info("tray - restarting app");
			try
			{
				Process process = new Process();
				Oslib.CfgDrvlet cfgdrvlet = Oslib.CfgDrvlet.THISAPP;
				process.StartInfo.FileName = Oslib.CfgGetDrvlet(ref cfgdrvlet);
				// The new instance is started with "-2". This one exits only after Start returns
				// true; an exception or a false result keeps it running and returns false, so the
				// caller re-enables the menu.
				process.StartInfo.Arguments = "-2";
				if (process.Start())
				{
					Log.Debug("tray - new app running");
					// Program.Exit runs before true is returned, so callers must not depend on
					// code after a successful restart.
					Program.Exit();
					return true;
				}
			}
			catch (Exception e)
			{
				Log.Error($"tray - new app NOT started: {e.Message}");
			}

			// tell our caller not to exit
			return false;
		}

		private static bool MenuActionExit()
		{
			// ask to exit
			Log.Debug("tray - asking to exit");
			String szMessage = String.Format(ixtadex.Resources.Strings.MenuExitPrompt, ixtadex.Resources.Strings.Title);
			if (DialogResult.Yes != MessageBox.ShowYesNo(szMessage))
			{
				Log.Debug("tray - user changed their mind");
				return false;
			}
			Log.Info("tray - exiting app");
			Program.Exit();
			return true;
		}

		// one of the menu items was clicked
		private void MenuConfig_Clicked(Object sender, EventArgs e)
		{
			ToolStripMenuItem toolstripmenuitem = sender as ToolStripMenuItem;
			if (toolstripmenuitem == null)
			{
				Log.Error("was not a menutiem");
				return;
			}
			Log.Debug("config clicked: " + toolstripmenuitem.Name);

			// we're already showing something, so refocus it
			if (m_form != null)
			{
				m_form.BringToFront();
				m_form.Activate();
				m_form.Focus();
				return;
			}

			if (toolstripmenuitem.Name == null)
			{
				Log.Error("programmer error - toolstripmenuitem.Name is null");
				return;
			}

			/* this is the menu name which is just a single string with the scanner modeldir a ; and then the config name
			*/
			CfgmgrCore.CoreError twacore;
			// Everything before the first ';' is the modeldir and everything after it is the
			// config key, so "a;b;c" gives "a" and "b;c".
			int iIndex = toolstripmenuitem.Name.IndexOf(';');
			if (iIndex == -1)
			{
				Log.Error("programmer error - ; is missing in menu name");
				twacore = CfgmgrCore.CoreError.Fail;
			}
			else
			{
				// all configs are redirected through the service so 1 thread can handle behavior
				twacore = CfgmgrCore.ConfigLaunch(toolstripmenuitem.Name.Substring(0, iIndex), toolstripmenuitem.Name.Substring(iIndex + 1));
			}

			String szErrorMessage;
			switch(twacore)
			{
				case CfgmgrCore.CoreError.Success:
					Log.Debug("button launched");
					return;

				// Every failure shows the same launch error message.
				default:
				case CfgmgrCore.CoreError.Fail:
				case CfgmgrCore.CoreError.NoModelNumber:
					szErrorMessage = ixtadex.Resources.Strings.ErrorActionLaunch;
					break;

				case CfgmgrCore.CoreError.Launch:
					szErrorMessage = ixtadex.Resources.Strings.ErrorActionLaunch;
					break;
			}
			MessageBox.ShowErrorUi(szErrorMessage);
		}

		private void CheckRefresh(bool a_blUpdateMenu = false)
		{
			// this needs protection because the main thread can wipe out the objects we reference here (because of an install on another thread); so don't do the needful there - we'll catch it next time or timer
			lock (m_objectLockMenu)
			{
				Log.Debug("refresh menu: " + m_blReloadAllScanners + " " + m_blReloadOneScanner);

				// maybe we have to refresh the items in the menu
				if (m_blReloadAllScanners || a_blUpdateMenu)
				{
					m_blReloadAllScanners = false;

					// remove all scanners regardless; but recreate them only if scanners are active
					ContextMenuFill();
				}
				else if (m_blReloadOneScanner)
				{
					m_blReloadOneScanner = false;

					// was the scanner being shown?
					if (m_szModelDirForm != null)
					{
						// ModelGet may give null; ContextMenuConfigsReplace then logs and leaves
						// the menu unchanged.
						ContextMenuConfigsReplace(CfgmgrCore.ModelGet(m_szModelDirForm));
					}
					else
					{
						Log.Error("programmer error - m_cfgmgrcoremodelForm is not set");
					}
				}
			}
		}

		/// <summary>
		/// load the menu items; we run this on every hotplug event... these used to be separate for each *model and then appended to a root menu; but we can't detect the top-bottom order of scanner plugs or unplugs where they will appear in the menu, so that's why we do it all at once
		/// </summary>
		private void ContextMenuFill(bool a_blAppIconOnly = false)
		{
			Log.Debug("fill menu: " + a_blAppIconOnly + " " + m_blReloadOneScanner);
			if (!a_blAppIconOnly)
			{
				m_blReloadAllScanners = false;
				m_blReloadOneScanner = false;

				if (m_notifyicon.ContextMenuStrip != null)
				{
					// clear all scanner and other menu items first
					m_notifyicon.ContextMenuStrip.Items.Clear();
				}
				else
				{
					// create the menu
					m_notifyicon.ContextMenuStrip = new ContextMenuStrip();
				}

				// set the context menu to the preferred language
				FormCore.CheckRtl(m_notifyicon.ContextMenuStrip);
			}

			// check state of connections
			m_blAnyConnected = false;

			if (m_notifyicon.ContextMenuStrip == null)
			{
				Log.Error("programmer error - m_notifyicon.ContextMenuStrip is null");
			}
			else
			{
				// reload all the scanners or just the Icon state
				foreach (CfgmgrCoreModel cfgmgrcoremodel in CfgmgrCore.Models)
				{
					if (!a_blAppIconOnly)
					{
						// separate the previous scanner
						if (m_notifyicon.ContextMenuStrip.Items.Count > 0)
							m_notifyicon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

						// load this scanner into the menu
						ContextMenuScannerReplace(cfgmgrcoremodel, m_notifyicon.ContextMenuStrip.Items.Count);
					}

					// The icon state counts Connected, while the menu text and configs use Online
					// or Simulation.
					if (cfgmgrcoremodel.Connected)
					{
						Log.Debug("scanner connected: " + cfgmgrcoremodel.DisplayName);
						m_blAnyConnected = true;
					}
				}

				if (!a_blAppIconOnly)
				{
					// add the settings and app menus
					m_notifyicon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

					ToolStripMenuItem toolstripmenuitemSettings = CreateMenuItem(ixtadex.Resources.Strings.MenuSettings, "settings", null, true);
					toolstripmenuitemSettings.DropDownItems.Add(CreateMenuItem(ixtadex.Resources.Strings.MenuImport, "import", ixtadex.Properties.Resources.MenuImport));

					// Export is hidden only in admin mode without elevation.
					if (!FormAdmin.IsAdminMode() || FormAdmin.IsElevated())
					{
						toolstripmenuitemSettings.DropDownItems.Add(CreateMenuItem(ixtadex.Resources.Strings.MenuExport, "export", ixtadex.Properties.Resources.MenuExport));
					}
					toolstripmenuitemSettings.DropDownItems.Add(new ToolStripSeparator());

					if (FormAdmin.ShowAdminMenu())
					{
						toolstripmenuitemSettings.DropDownItems.Add(CreateMenuItem(ixtadex.Resources.Strings.MenuAdmin, "admin", ixtadex.Properties.Resources.MenuAdmin));
					}
					toolstripmenuitemSettings.DropDownItems.Add(CreateMenuItem(ixtadex.Resources.Strings.MenuDiag, "diag", ixtadex.Properties.Resources.MenuDiag));
					toolstripmenuitemSettings.DropDownItems.Add(new ToolStripSeparator());

					toolstripmenuitemSettings.DropDownItems.Add(CreateMenuItem(ixtadex.Resources.Strings.MenuAbout, "about", ixtadex.Properties.Resources.MenuAbout));
					toolstripmenuitemSettings.DropDownItems.Add(CreateMenuItem(ixtadex.Resources.Strings.MenuRestart, "restart", ixtadex.Properties.Resources.MenuRestart));
					toolstripmenuitemSettings.DropDownItems.Add(CreateMenuItem(ixtadex.Resources.Strings.MenuExit, "exit", ixtadex.Properties.Resources.MenuExit));

					m_notifyicon.ContextMenuStrip.Items.Add(toolstripmenuitemSettings);
				}
			}

			// reload the app icon state
			RefreshIcon();

			// let the form know changes happened in case they don't automatically scan events
			if (m_form != null)
			{
				if (m_form is FormMain formMain)
					formMain.ConnectionChanged();
			}
		}

		private ToolStripMenuItem CreateMenuItem(String a_szLabel, String a_szName, Image a_image = null, bool a_blSubmenu = false)
		{
			// Submenu parents get no click handler. New items start disabled while a form is open,
			// so a rebuild does not re-enable them.
			return new ToolStripMenuItem(a_szLabel, a_image, a_blSubmenu ? null : MenuScanner_Clicked, a_szName)
			{
				Enabled = m_form == null
			};
		}

		// add or replace the specified scanner in the menu, followed by its configs
		// access to the Model can happen from another thread, which would include deletion for a device plug event (although not purging...)
		private void ContextMenuScannerReplace(CfgmgrCoreModel a_cfgmgrcoremodel, int a_iIndex = -1)
		{
			Log.Debug("find model: " + a_cfgmgrcoremodel.ModelDir);
			// A non-negative a_iIndex inserts at that position, as ContextMenuFill does with the
			// current item count. A negative one replaces this modeldir's existing item.
			int iIndex = a_iIndex;

			// there's an old menu here
			if (iIndex < 0 && m_notifyicon.ContextMenuStrip != null)
			{
				// find the scanner in our list
				for (int i = 0; i < m_notifyicon.ContextMenuStrip.Items.Count; i++)
				{
					if (String.Equals(m_notifyicon.ContextMenuStrip.Items[i].Name, a_cfgmgrcoremodel.ModelDir))
					{
						Log.Debug("found model at: " + i);

						// wipe out the replaced scanner
						m_notifyicon.ContextMenuStrip.Items.RemoveAt(i);
						iIndex = i;
						break;
					}
				}

				if (iIndex < 0)
				{
					Log.Error("programmer error - modeldir not found: " + a_cfgmgrcoremodel.ModelDir);
					return;
				}

				Log.Debug("found model at: " + iIndex);
				m_notifyicon.ContextMenuStrip.Items.RemoveAt(iIndex);
			}

			// does this scanner have a logo?
			Image image = a_cfgmgrcoremodel.GetGraphic(true);

			// a trailing space marks a read-only identity in admin mode
			String szSuffix = "...";
			// In admin mode a read-only identity gets a trailing space, e.g. "Model..." becomes
			// "Model... ". MenuScanner_Clicked depends on exactly this.
			if (FormAdmin.IsAdminMode() && CfgmgrCore.ScannerIdentityIsReadOnly(a_cfgmgrcoremodel.ModelDir))
			{
				szSuffix += " ";
			}

			// replace this now
			ToolStripMenuItem toolstripmenuitemScanner = new ToolStripMenuItem(a_cfgmgrcoremodel.ModelDirUser + szSuffix, image, MenuScanner_Clicked, a_cfgmgrcoremodel.ModelDir);
			// Online or simulated scanners show their model number in bold; the rest show only
			// ModelDirUser and get no config items.
			if (a_cfgmgrcoremodel.Online || a_cfgmgrcoremodel.Simulation)
			{
				toolstripmenuitemScanner.Text = a_cfgmgrcoremodel.ModelNumberUser + szSuffix;
				toolstripmenuitemScanner.Font = new Font(toolstripmenuitemScanner.Font, FontStyle.Bold);
			}

			// if a FormMain is open, don't let other scanners be accessed
			if (m_form != null && !String.Equals(a_cfgmgrcoremodel.ModelDir, m_szFormMenuName))
			{
				toolstripmenuitemScanner.Enabled = false;
			}
			m_notifyicon.ContextMenuStrip?.Items.Insert(iIndex, toolstripmenuitemScanner);

			// update the configs for the scanner
			ContextMenuConfigsReplace(a_cfgmgrcoremodel);
		}

		private void ContextMenuConfigsReplace(CfgmgrCoreModel a_cfgmgrcoremodel)
		{
			if (a_cfgmgrcoremodel == null)
			{
				Log.Error("programmer error - no model info");
				return;
			}

			if (m_notifyicon.ContextMenuStrip == null)
			{
				Log.Error("programmer error - no context menu assigned yet");
				return;
			}

			Log.Debug("find scanner for: " + a_cfgmgrcoremodel.ModelDir);
			int iIndex = -1;
			// get rid of the old configmgr menu items belonging to this scanner
			for (int i=0; i < m_notifyicon.ContextMenuStrip.Items.Count; i++)
			{
				if (String.Equals(m_notifyicon.ContextMenuStrip.Items[i].Name, a_cfgmgrcoremodel.ModelDir))
				{
					Log.Debug("found scanner at: " + i);

					// wipe out the replaced scanner's configs
					iIndex = i;
					break;
				}
			}

			if (iIndex < 0)
			{
				Log.Error("programmer error - modeldir not found: " + a_cfgmgrcoremodel.ModelDir);
				return;
			}

			iIndex++;
			// The configs of a scanner are the items after it up to the next separator, e.g. [A,
			// cfg1, cfg2, ---, B] loses cfg1 and cfg2. This relies on ContextMenuFill adding a
			// separator between scanners and before the settings menu.
			while (iIndex < m_notifyicon.ContextMenuStrip.Items.Count && m_notifyicon.ContextMenuStrip.Items[iIndex] is not ToolStripSeparator)
			{
				m_notifyicon.ContextMenuStrip.Items.RemoveAt(iIndex);
			}

			// not connected so don't build the submenu(s)
			if (!a_cfgmgrcoremodel.Online && !a_cfgmgrcoremodel.Simulation)
			{
				Log.Debug("no scanner connected, so don't show configs: " + a_cfgmgrcoremodel.ModelDir);
				return;
			}

			// replace the menu for this scanner
			ContextMenuConfigsInsert(iIndex, a_cfgmgrcoremodel.ModelDir);
		}

		private void ContextMenuConfigsInsert(int a_iIndex, String a_szModelDir)
		{
			// now scan all the possible configs
			foreach (CfgmgrDataConfig cfgmgrdataconfig in CfgmgrCore.ScannerConfigs(a_szModelDir))
			{
				ActionInfo actioninfo = new ActionInfo(a_szModelDir, cfgmgrdataconfig);

				// Shown only if the menu allows it and the config asks for it.
				if (actioninfo.ShowInMenuMenuAllowed && actioninfo.ShowInMenu)
				{
					// build the menu text
					String szName = "";
					szName += actioninfo.Config.Name;
					if (actioninfo.Config.Button != 0)
					{
						// A config bound to a button is prefixed with its number, e.g. button 3
						// and name "Scan" give "3. Scan". Button 0 means no prefix.
						szName = actioninfo.Config.Button.ToString() + ". " + szName;
					}
					// The key is the modeldir and the config key joined by ';', e.g. "dirA;key1".
					// MenuConfig_Clicked splits it at the first ';', so a modeldir must not
					// contain ';'.
					String szKey = a_szModelDir + ";" + actioninfo.Config.Key;
					ToolStripMenuItem toolstripmenuitemConfig = new ToolStripMenuItem(szName, actioninfo.Config.GraphicImage, MenuConfig_Clicked, szKey);

					// strike out if the action won't be available
					if (!actioninfo.Valid)
					{
						toolstripmenuitemConfig.Font = new Font(toolstripmenuitemConfig.Font, FontStyle.Strikeout);
					}

					// add to the context menu
					toolstripmenuitemConfig.Enabled = m_form == null;
					m_notifyicon.ContextMenuStrip?.Items.Insert(a_iIndex, toolstripmenuitemConfig);
					a_iIndex++;
				}
			}
		}

		/// <summary>
		/// Only sets flags; the menu is rebuilt later by CheckRefresh under the menu lock.
		/// </summary>
		private void ConfigChanged(String a_szModelDir)
		{
			// if it's the current FormMain, we update it
			if (m_szModelDirForm != null && String.Equals(a_szModelDir, m_szModelDirForm))
			{
				Log.Debug("config changed for scanner being shown: " + a_szModelDir);
				m_blReloadOneScanner = true;
			}
			else
			{
				Log.Error("config changed for scanner that isn't being shown: " + a_szModelDir);
				m_blReloadAllScanners = true;
			}
		}

		// lock to avoid re-entrancy because msices are evil; note that we want to protect people from plugging in 10 modules and not enumerating ALL of their services: console display shows that we can get task switched ~200 times and the process still completes 1-2 sec later, but 100 threads isn't quite so good either??
		private bool m_blFilling;
		/// <summary>
		/// Volatile because ScannerOnlineChanged sets it from the callback while Fill's loop reads
		/// it.
		/// </summary>
		private volatile bool m_blFillingNeedsRedo;

		private void ScannerOnlineChanged()
		{
			// if we're still getting callbacks from Fill() enumeration and filling the menu but haven't finished, make a note to redo that
			if (m_blFilling)
			{
				Log.Debug("***got callback while still filling***");
				m_blFillingNeedsRedo = true;
				return;
			}

			lock (m_objectLockMenu)
			{
				// if menu is open, update the scanner but don't close the menu
				if (m_notifyicon.ContextMenuStrip != null && m_notifyicon.ContextMenuStrip.Visible)
				{
					// The menu is open, so it is rebuilt in full on the menu's UI thread while the
					// user keeps it open.
					m_notifyicon.ContextMenuStrip.BeginInvoke(new MethodInvoker(() =>
					{
						lock (m_objectLockMenu)
						{
							ContextMenuFill(false);
						}
					}));
					return;
				}

				// if menu is closed, we can go ahead and modify it right now
				m_blReloadAllScanners = true;
				ContextMenuFill(true);
			}
		}
	}
}

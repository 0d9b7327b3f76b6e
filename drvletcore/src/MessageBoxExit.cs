/*
 * Keeps an exit-message file that records a failure status, and turns failed core replies into an
 * error dialog. ShowCoreError filters a reply by command and status. Unless the file already
 * exists, the environment disables it, or a registered delegate handles it, it writes the status
 * to the file and then shows an error through MessageBox. For the parent it prefers the control,
 * then the native handle, then none. MessageBox reads the same file through PreviouslyShown to
 * suppress exit prompts, and writes it through FileSet. The parents and the delegate are static
 * state set by Register and the SetParent methods and shared by all callers.
 */
using System;
using System.Windows.Forms;
using drvletcore.Resources;

namespace drvletcore
{
	public class MessageBoxExit
	{
		/// <summary>
		/// Returning true means the host handled the error, so ShowCoreError neither writes the
		/// file nor shows its own dialog.
		/// </summary>
		public delegate bool DelegateShowCoreError(string a_szReply, string a_szCommand, string a_szText);

		/// <summary>
		/// Replaces any earlier delegate; passing null brings back the built-in dialog.
		/// </summary>
		public static void Register(DelegateShowCoreError a_delegateshowcoreerror)
		{
			ms_delegateshowcoreerror = a_delegateshowcoreerror;
		}

		/// <summary>
		/// Returns the previous parent so a caller can restore it later. ShowCoreError prefers this
		/// control over the native handle.
		/// </summary>
		public static Control SetParentDrvlet(Control a_control)
		{
			Control controlParentPrevious = ms_controlParent;
			ms_controlParent = a_control;
			return controlParentPrevious;
		}

		/// <summary>
		/// Several keywords share the generic fail text; for example, "disconnected" gives
		/// StatusFail while "deviceoffline" gives StatusDisconnected. Unknown or null statuses fall
		/// to the default and also give StatusFail.
		/// </summary>
		public static string StatusToText(string a_szStatus)
		{
			switch (a_szStatus)
			{
				case "success":                return Strings.StatusSuccess;
				case "fail":                   return Strings.StatusFail;
				case "useraction":             return Strings.StatusFail;
				case "busy":                   return Strings.StatusBusy;
				case "notcomplete":            return Strings.StatusFail;
				case "cleanguides":            return Strings.StatusCleanGuides;
				case "coveropen":              return Strings.StatusCoverOpen;
				case "deviceoffline":          return Strings.StatusDisconnected;
				case "disconnected":           return Strings.StatusFail;
				case "multifeed":              return Strings.StatusMultiFeed;
				case "nomedia":                return Strings.StatusNoMedia;
				case "nomemory":               return Strings.StatusNoMemory;
				case "notowner":               return Strings.StatusNotOwner;
				case "paperjam":               return Strings.StatusPaperjam;
				case "noprintheadfound":       return Strings.StatusNoPrintHeadFound;
				case "nowhitepatchfound":      return Strings.StatusNoWhitePatchFound;
				case "nofeederfound":          return Strings.StatusFail;
				case "notenoughpages":         return Strings.StatusFail;
				case "notenoughcolor":         return Strings.StatusFail;
				case "calibrationrequired":    return Strings.StatusFail;
				case "processexited":          return Strings.StatusFail;
				case "lampswarming":           return Strings.StatusFail;
				case "invalidstate":           return Strings.StatusFail;
				case "criticalerror":          return Strings.StatusFail;
				case "endofsheet":             return Strings.StatusFail;
				case "endofoutput":            return Strings.StatusFail;
				case "endofmessages":          return Strings.StatusFail;
				case "noimageready":           return Strings.StatusFail;
				case "ecdocustomlearnfail":    return Strings.StatusFail;
				default:                       break;
			}
			return Strings.StatusFail;
		}

		/// <summary>
		/// Native-handle counterpart of SetParentDrvlet. ShowCoreError uses it only when no control
		/// parent is set.
		/// </summary>
		internal static IntPtr SetParentApplication(IntPtr a_intptr)
		{
			IntPtr intptrPrevious = ms_intptrParent;
			ms_intptrParent = a_intptr;
			return intptrPrevious;
		}

		/// <summary>
		/// PreviouslyShown only checks whether the file exists, so deleting it lets exit prompts
		/// and core errors show again.
		/// </summary>
		internal static void FileClear()
		{
			string szFileName = FileName();
			if (string.IsNullOrEmpty(szFileName) == true)
			{
				return;
			}
			OslibFile.Delete(szFileName);
		}

		/// <summary>
		/// Builds the report XML from the status, the info and the text. The default force
		/// overwrites an existing file.
		/// </summary>
		internal static void FileSet(string a_szStatus,
									 string a_szStatusInfo,
									 string a_szText,
									 bool a_blForce = true)
		{
			FileWrite(Oslib.XmlTaskGenerateReportStatus(a_szStatus, a_szStatusInfo, a_szText), a_blForce);
		}

		/// <summary>
		/// An existing file means a message was already recorded, and a missing configured path
		/// never suppresses. With the override, a file containing the driver origin tag does not
		/// count, so the caller may still show its message.
		/// </summary>
		internal static bool PreviouslyShown(in bool a_blAppOverride = false)
		{
			string szFileName = FileName();
			if (string.IsNullOrEmpty(szFileName) == true)
			{
				return false;
			}
			if (OslibFile.Exists(szFileName) == true)
			{
				if (a_blAppOverride == true)
				{
					string szRead = OslibFile.Read(szFileName) ?? "";
					if (szRead.Contains("<origin>driver</origin>") == true)
					{
						return false;
					}
				}
				Oslib.LogDebug("exit message - skipping: already shown");
				return true;
			}
			return false;
		}

		/// <summary>
		/// The lock makes the whole check, write and show sequence run one caller at a time. A null
		/// command, an empty reply or a successful reply returns before any work.
		/// </summary>
		internal static void ShowCoreError(in string a_szReply,
										   in string a_szCommand = "",
										   in string a_szTask = "",
										   in bool a_blAppOverride = false)
		{
			lock(ms_objectLockShowCoreError)
			{
				if (a_szCommand == null)
				{
					return;
				}
				if (string.IsNullOrEmpty(a_szReply) == true)
				{
					return;
				}
				if (Oslib.XmlIsStatusSuccess(a_szReply) == true)
				{
					return;
				}

				// Empty, open and begin commands report any non-success reply, "get" reports only
				// a fixed set of statuses, and other commands report unless the task is the event
				// list.
				bool blReport = false;
				switch (a_szCommand)
				{
					case "":
					case "interfaceopen":
					case "sessionbegin":
					case "scanbegin":
					case "uibegin":
					{
						blReport = true;
						break;
					}
					case "get":
					{
						string szStatus = Oslib.XmlGetStatus(a_szReply);
						if (szStatus == null)
						{
							break;
						}
						// Switching on length, then on the first character, narrows the candidates
						// before the full comparison. For example, "busy" has length 4 but is not
						// "fail", so it is not reported.
						switch (szStatus.Length)
						{
							case 4:
							{
								if (szStatus == "fail")
								{
									blReport = true;
								}
								break;
							}
							case 8:
							{
								if (szStatus == "nomemory")
								{
									blReport = true;
								}
								break;
							}
							case 11:
							{
								switch (szStatus[0])
								{
									case 'c':
									{
										if (szStatus == "cleanguides")
										{
											blReport = true;
										}
										break;
									}
									case 'n':
									{
										if (szStatus == "notcomplete")
										{
											blReport = true;
										}
										break;
									}
								}
								break;
							}
							case 12:
							{
								switch (szStatus[0])
								{
									case 'd':
									{
										if (szStatus == "disconnected")
										{
											blReport = true;
										}
										break;
									}
									case 'i':
									{
										if (szStatus == "invalidstate")
										{
											blReport = true;
										}
										break;
									}
								}
								break;
							}
							case 13:
							{
								switch (szStatus[0])
								{
									case 'c':
									{
										if (szStatus == "criticalerror")
										{
											blReport = true;
										}
										break;
									}
									case 'd':
									{
										if (szStatus == "deviceoffline")
										{
											blReport = true;
										}
										break;
									}
									case 'n':
									{
										if (szStatus == "nofeederfound")
										{
											blReport = true;
										}
										break;
									}
									case 'p':
									{
										if (szStatus == "processexited")
										{
											blReport = true;
										}
										break;
									}
								}
								break;
							}
							case 17:
							{
								if (szStatus == "nowhitepatchfound")
								{
									blReport = true;
								}
								break;
							}
							case 19:
							{
								if (szStatus == "calibrationrequired")
								{
									blReport = true;
								}
								break;
							}
						}
						break;
					}
					default:
					{
						// Event-list tasks are excluded, so their failures stay silent for
						// commands outside the named list.
						if (string.IsNullOrEmpty(a_szTask) == false)
						{
							if (a_szTask.Contains("<id>eventlist</id>") == true)
							{
								break;
							}
						}
						blReport = true;
						break;
					}
				}

				if (blReport == false)
				{
					return;
				}

				// Runs after filtering, so only reportable errors can be skipped. The override
				// lets a driver-origin file not block this dialog.
				if (PreviouslyShown(in a_blAppOverride) == true)
				{
					Oslib.LogDebug("exit message - skipping: " + a_szReply);
					return;
				}

				// This switch is checked before anything is written, so disabled errors leave no
				// exit file behind.
				if ((Environment.GetEnvironmentVariable("GARTEDOR_SHOWEXITMESSAGEDISABLED") ?? "0") == "1")
				{
					return;
				}
				// ReplyToText logs the raw status and info but returns only the localized status
				// text.
				string szText = ReplyToText(a_szReply);
				if ((ms_delegateshowcoreerror != null) && (ms_delegateshowcoreerror(a_szReply, a_szCommand, szText) == true))
				{
					return;
				}

				// The file is written before the dialog, with the command as status info. From
				// here on, MessageBox prompts using Exit or a Skip choice are suppressed.
				FileSet(Oslib.XmlGetContent(a_szReply, "status", "unknown"), a_szCommand, szText);

				if (ms_controlParent != null)
				{
					// ExitButton.None is passed so this dialog is neither suppressed by the file
					// just written nor writes it a second time.
					MessageBox.ShowErrorScan(ms_controlParent, szText, MessageBox.ExitButton.None);
					return;
				}
				if (ms_intptrParent != IntPtr.Zero)
				{
					MessageBox.ShowErrorScan(ms_intptrParent, szText, MessageBox.ExitButton.None);
					return;
				}
				MessageBox.ShowErrorScan(szText, MessageBox.ExitButton.None);
			}
		}

		/// <summary>
		/// Without force an existing file is kept; with force it is replaced. An unconfigured path
		/// makes this do nothing.
		/// </summary>
		private static void FileWrite(string a_szReply, bool a_blForce = false)
		{
			string szFileName = FileName();
			if (string.IsNullOrEmpty(szFileName) == true)
			{
				return;
			}
			if (OslibFile.Exists(szFileName) == true)
			{
				if (a_blForce == false)
				{
					Oslib.LogDebug("exit message - skipping: " + a_szReply);
					return;
				}
				Oslib.LogDebug("exit message - overwrite: " + a_szReply);
			}
			Oslib.LogDebug("exit message - set: " + a_szReply);
			OslibFile.Write(szFileName, a_szReply);
		}

		/// <summary>
		/// An empty string signals that no path is configured, and every caller treats that as "no
		/// file".
		/// </summary>
		private static string FileName()
		{
			string szFileName = Oslib.CfgGetPath(Oslib.OsCfgPath.OS_PATH_WRITEABLE_FILE_SHOWEXITMESSAGE);
			if (string.IsNullOrEmpty(szFileName) == true)
			{
				Oslib.LogError("no showexitmessage file");
				return "";
			}
			return szFileName;
		}

		/// <summary>
		/// For example, status "fail" with empty statusinfo logs "fail" and returns
		/// Strings.StatusFail. A missing status becomes "unknown", which also maps to StatusFail.
		/// </summary>
		private static string ReplyToText(string a_szReply)
		{
			string szStatus = Oslib.XmlGetContent(a_szReply, "status", "unknown");
			string szStatusInfo = Oslib.XmlGetContent(a_szReply, "statusinfo", "");
			string szTextRaw = szStatus + (string.IsNullOrEmpty(szStatusInfo) == true ? "" : Environment.NewLine + szStatusInfo);
			Oslib.LogInfo(szTextRaw);
			return MessageBoxExit.StatusToText(szStatus);
		}

		/// <summary>
		/// Static state shared by every caller. The lock object guards only ShowCoreError.
		/// </summary>
		private static readonly object ms_objectLockShowCoreError = new object();
		private static DelegateShowCoreError ms_delegateshowcoreerror = null;
		private static Control ms_controlParent = null;
		private static IntPtr ms_intptrParent = IntPtr.Zero;
	}
}

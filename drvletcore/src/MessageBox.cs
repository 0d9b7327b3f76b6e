/*
 * Shows a custom modal dialog through a set of static helpers that all end up in ShowInternal,
 * where the real logic lives. Each public helper only fixes the button set, icon, default button
 * or parent (none, a native window handle, or a WinForms control) and passes the rest on.
 * ShowInternal can return a result without showing anything: when an environment variable disables
 * dialogs, or when an exit-type prompt meets an exit message already recorded by MessageBoxExit.
 * After a dialog is shown, the ExitButton choice decides whether the user's answer is written as
 * an exit status through MessageBoxExit.FileSet.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
	/// <summary>
	/// Holds only static members and two nested enums, and takes the same WinForms parameter types
	/// as the standard message box so callers can switch with little change.
	/// </summary>
	public class MessageBox
	{
		/// <summary>
		/// Ownerless variant: ShowInternal receives a null owner and a null native handle, which it
		/// turns into IntPtr.Zero.
		/// </summary>
		public static DialogResult Show(string a_szText = "",
										ExitButton a_exitbutton = ExitButton.None,
										string a_szExitStatus = "",
										MessageBoxButtons a_messageboxbuttons = MessageBoxButtons.OK,
										System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.None,
										MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1,
										string a_szCaption = null)
		{
			return ShowInternal(a_szText, a_exitbutton, a_szExitStatus, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption);
		}

		/// <summary>
		/// Parents the dialog on a native window handle that has no WinForms control. The handle
		/// goes to the form constructor, not to ShowDialog, and the managed owner stays null.
		/// </summary>
		public static DialogResult Show(IntPtr a_intptrExternal,
										string a_szText,
										ExitButton a_exitbutton = ExitButton.None,
										string a_szExitStatus = "",
										MessageBoxButtons a_messageboxbuttons = MessageBoxButtons.OK,
										System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.None,
										MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1,
										string a_szCaption = null)
		{
			return ShowInternal(a_szText, a_exitbutton, a_szExitStatus, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption, null, a_intptrExternal);
		}

		/// <summary>
		/// A Control is an IWin32Window, so it becomes the ShowDialog owner, while the
		/// native-handle argument stays null and becomes IntPtr.Zero.
		/// </summary>
		public static DialogResult Show(System.Windows.Forms.Control a_controlParent,
										string a_szText,
										ExitButton a_exitbutton = ExitButton.None,
										string a_szExitStatus = "",
										MessageBoxButtons a_messageboxbuttons = MessageBoxButtons.OK,
										System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.None,
										MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1,
										string a_szCaption = null)
		{
			return ShowInternal(a_szText, a_exitbutton, a_szExitStatus, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption, a_controlParent);
		}

		/// <summary>
		/// Defaults to ExitButton.Exit. Unless the caller overrides it, pressing OK writes an exit
		/// status, and the dialog is skipped entirely when an exit message already exists.
		/// </summary>
		public static DialogResult ShowErrorScan(string a_szText = "",
												 ExitButton a_exitbutton = ExitButton.Exit,
												 string a_szExitStatus = "",
												 string a_szCaption = null)
		{
			return Show(a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, a_szCaption);
		}

		public static DialogResult ShowErrorScan(IntPtr a_intptrExternal,
												 string a_szText = "",
												 ExitButton a_exitbutton = ExitButton.Exit,
												 string a_szExitStatus = "",
												 string a_szCaption = null)
		{
			return Show(a_intptrExternal, a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, a_szCaption);
		}

		public static DialogResult ShowErrorScan(System.Windows.Forms.Control a_controlParent,
												 string a_szText = "",
												 ExitButton a_exitbutton = ExitButton.Exit,
												 string a_szExitStatus = "",
												 string a_szCaption = null)
		{
			return Show(a_controlParent, a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, a_szCaption);
		}

		/// <summary>
		/// Same OK and Error dialog as ShowErrorScan, but it defaults to ExitButton.None, so it
		/// neither records an exit status nor is suppressed by an earlier one.
		/// </summary>
		public static DialogResult ShowErrorUi(string a_szText = "",
											   ExitButton a_exitbutton = ExitButton.None,
											   string a_szExitStatus = "",
											   string a_szCaption = null)
		{
			return Show(a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, a_szCaption);
		}

		public static DialogResult ShowOkCancel(string a_szText = "",
												ExitButton a_exitbutton = ExitButton.None,
												string a_szExitStatus = "",
												bool a_blDefaultCancel = true,
												System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.None,
												string a_szCaption = null)
		{
			// Button2 is Cancel in an OKCancel set. With the default a_blDefaultCancel = true,
			// Enter cancels; false moves the default to OK (Button1).
			MessageBoxDefaultButton messageboxdefaultbutton = MessageBoxDefaultButton.Button2;
			if (a_blDefaultCancel == false)
			{
				messageboxdefaultbutton = MessageBoxDefaultButton.Button1;
			}
			return Show(a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.OKCancel, a_messageboxicon, messageboxdefaultbutton, a_szCaption);
		}

		public static DialogResult ShowOkCancelWarning(string a_szText = "",
													   ExitButton a_exitbutton = ExitButton.None,
													   string a_szExitStatus = "",
													   string a_szCaption = null)
		{
			// The warning form always keeps Cancel as the default button.
			return ShowOkCancel(a_szText, a_exitbutton, a_szExitStatus, true, System.Windows.Forms.MessageBoxIcon.Warning, a_szCaption);
		}

		public static DialogResult ShowYesNo(string a_szText = "",
											 ExitButton a_exitbutton = ExitButton.None,
											 string a_szExitStatus = "",
											 bool a_blDefaultNo = true,
											 System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.Question,
											 string a_szCaption = null)
		{
			// Button2 is No in a YesNo set, so No is the default unless a_blDefaultNo is false, in
			// which case Yes (Button1) becomes the default.
			MessageBoxDefaultButton messageboxdefaultbutton = MessageBoxDefaultButton.Button2;
			if (a_blDefaultNo == false)
			{
				messageboxdefaultbutton = MessageBoxDefaultButton.Button1;
			}
			return Show(a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.YesNo, a_messageboxicon, messageboxdefaultbutton, a_szCaption);
		}

		/// <summary>
		/// Same default-button rule as the ownerless overload, with the result forwarded to the
		/// native-handle Show.
		/// </summary>
		public static DialogResult ShowYesNo(IntPtr a_intptrExternal,
											 string a_szText = "",
											 ExitButton a_exitbutton = ExitButton.None,
											 string a_szExitStatus = "",
											 bool a_blDefaultNo = true,
											 System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.Question,
											 string a_szCaption = null)
		{
			MessageBoxDefaultButton messageboxdefaultbutton = MessageBoxDefaultButton.Button2;
			if (a_blDefaultNo == false)
			{
				messageboxdefaultbutton = MessageBoxDefaultButton.Button1;
			}
			return Show(a_intptrExternal, a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.YesNo, a_messageboxicon, messageboxdefaultbutton, a_szCaption);
		}

		/// <summary>
		/// Same default-button rule, with the control passed on as the ShowDialog owner.
		/// </summary>
		public static DialogResult ShowYesNo(System.Windows.Forms.Control a_controlParent,
											 string a_szText = "",
											 ExitButton a_exitbutton = ExitButton.None,
											 string a_szExitStatus = "",
											 bool a_blDefaultNo = true,
											 System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.Question,
											 string a_szCaption = null)
		{
			MessageBoxDefaultButton messageboxdefaultbutton = MessageBoxDefaultButton.Button2;
			if (a_blDefaultNo == false)
			{
				messageboxdefaultbutton = MessageBoxDefaultButton.Button1;
			}
			return Show(a_controlParent, a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.YesNo, a_messageboxicon, messageboxdefaultbutton, a_szCaption);
		}

		/// <summary>
		/// Warning variants of ShowYesNo always keep No as the default.
		/// </summary>
		public static DialogResult ShowYesNoWarning(string a_szText = "",
													ExitButton a_exitbutton = ExitButton.None,
													string a_szExitStatus = "",
													string a_szCaption = null)
		{
			return ShowYesNo(a_szText, a_exitbutton, a_szExitStatus, true, System.Windows.Forms.MessageBoxIcon.Warning, a_szCaption);
		}

		public static DialogResult ShowYesNoWarning(IntPtr a_intptrExternal,
													string a_szText = "",
													ExitButton a_exitbutton = ExitButton.None,
													string a_szExitStatus = "",
													string a_szCaption = null)
		{
			return ShowYesNo(a_intptrExternal, a_szText, a_exitbutton, a_szExitStatus, true, System.Windows.Forms.MessageBoxIcon.Warning, a_szCaption);
		}

		public static DialogResult ShowYesNoWarning(System.Windows.Forms.Control a_controlParent,
													string a_szText = "",
													ExitButton a_exitbutton = ExitButton.None,
													string a_szExitStatus = "",
													string a_szCaption = null)
		{
			return ShowYesNo(a_controlParent, a_szText, a_exitbutton, a_szExitStatus, true, System.Windows.Forms.MessageBoxIcon.Warning, a_szCaption);
		}

		/// <summary>
		/// Button3 is Cancel in a YesNoCancel set, so by default Enter cancels.
		/// </summary>
		public static DialogResult ShowYesNoCancel(string a_szText = "",
												   ExitButton a_exitbutton = ExitButton.None,
												   string a_szExitStatus = "",
												   MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button3,
												   System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.Question,
												   string a_szCaption = null)
		{
			return Show(a_szText, a_exitbutton, a_szExitStatus, MessageBoxButtons.YesNoCancel, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption);
		}

		public static DialogResult ShowYesNoCancelWarning(string a_szText = "",
														  ExitButton a_exitbutton = ExitButton.None,
														  string a_szExitStatus = "",
														  MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button3,
														  string a_szCaption = null)
		{
			return ShowYesNoCancel(a_szText, a_exitbutton, a_szExitStatus, a_messageboxdefaultbutton, System.Windows.Forms.MessageBoxIcon.Warning, a_szCaption);
		}

		/// <summary>
		/// Image-only dialog: the text is empty, there is no owner and no native handle, and the
		/// bitmap is the last argument of ShowInternal.
		/// </summary>
		public static DialogResult ShowImage(Bitmap a_bitmap,
											 ExitButton a_exitbutton = ExitButton.None,
											 string a_szExitStatus = "",
											 MessageBoxButtons a_messageboxbuttons = MessageBoxButtons.OK,
											 System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.None,
											 MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1,
											 string a_szCaption = null)
		{
			return ShowInternal("", a_exitbutton, a_szExitStatus, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption, null, null, a_bitmap);
		}

		/// <summary>
		/// Gives the result the user chose, or a computed default when the dialog is disabled or
		/// suppressed, and may record the exit status afterwards.
		/// </summary>
		private static DialogResult ShowInternal(string a_szText,
												 ExitButton a_exitbutton = ExitButton.None,
												 string a_szExitStatus = "",
												 MessageBoxButtons a_messageboxbuttons = MessageBoxButtons.OK,
												 System.Windows.Forms.MessageBoxIcon a_messageboxicon = System.Windows.Forms.MessageBoxIcon.None,
												 MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1,
												 string a_szCaption = null,
												 System.Windows.Forms.IWin32Window iwin32windowParent = null,
												 IntPtr? a_intptrExternal = null,
												 Bitmap a_bitmap = null)
		{

			// A null handle means none was given. Turning it into IntPtr.Zero lets the comparison
			// below and the later .Value read work.
			if (a_intptrExternal == null)
			{
				a_intptrExternal = IntPtr.Zero;
			}

			// A managed owner takes precedence: when both are given, the native handle is dropped
			// and only the ShowDialog owner parents the form.
			if ((a_intptrExternal != IntPtr.Zero) && (iwin32windowParent != null))
			{
				a_intptrExternal = IntPtr.Zero;
			}

			// Only the exact value "1" disables dialogs; an unset variable counts as "0". The
			// result then comes from MessageBoxForm.DefaultDialogResult for this button set and
			// default button. Because this returns early, no exit status is written.
			if ((Environment.GetEnvironmentVariable("GARTEDOR_SHOWMESSAGEDISABLED") ?? "0") == "1")
			{
				DialogResult dialogResultDisabled = MessageBoxForm.DefaultDialogResult(a_messageboxbuttons, a_messageboxdefaultbutton);
				Oslib.LogDebug("messagebox - disabled: (" + dialogResultDisabled.ToString() + ") " + a_szText);
				return dialogResultDisabled;
			}

			// Only Exit and the Skip choices can be suppressed. ExitForce and the plain Yes, No,
			// Cancel and NoCancel choices still show when an exit message exists.
			bool blExitSkip = false;
			switch (a_exitbutton)
			{
				case ExitButton.Exit:
				case ExitButton.YesSkip:
				case ExitButton.NoSkip:
				case ExitButton.CancelSkip:
				case ExitButton.NoCancelSkip:
				{
					blExitSkip = true;
					break;
				}
			}

			if (blExitSkip == true)
			{
				bool blCheck = false;
				// The override is passed as false, so any existing exit-message file, including
				// one of driver origin, suppresses this dialog and returns the default result.
				if (MessageBoxExit.PreviouslyShown(in blCheck) == true)
				{
					DialogResult dialogResultSkip = MessageBoxForm.DefaultDialogResult(a_messageboxbuttons, a_messageboxdefaultbutton);
					Oslib.LogDebug("messagebox - skipping, have previous: (" + dialogResultSkip.ToString() + ") " + a_szText);
					return dialogResultSkip;
				}
			}

			DialogResult dialogreturn;

			// ShowDialog does not dispose a modal form when it closes, so the using block disposes
			// it; only the DialogResult is kept.
			using (MessageBoxForm messageboxform = new MessageBoxForm(a_szText, a_szCaption, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_intptrExternal.Value, a_bitmap, true))
			{
				dialogreturn = messageboxform.ShowDialog(iwin32windowParent);
			}

			// Exit and ExitForce record after any answer. The others record only when the pressed
			// button matches; for example, NoCancel records on No or Cancel but not on Yes. None
			// records nothing.
			bool blExitWrite = false;
			switch (a_exitbutton)
			{
				case ExitButton.Exit:
				case ExitButton.ExitForce:
				{
					blExitWrite = true;
					break;
				}
				case ExitButton.Yes:
				case ExitButton.YesSkip:
				{
					blExitWrite = (dialogreturn == System.Windows.Forms.DialogResult.Yes);
					break;
				}
				case ExitButton.No:
				case ExitButton.NoSkip:
				{
					blExitWrite = (dialogreturn == System.Windows.Forms.DialogResult.No);
					break;
				}
				case ExitButton.Cancel:
				case ExitButton.CancelSkip:
				{
					blExitWrite = (dialogreturn == System.Windows.Forms.DialogResult.Cancel);
					break;
				}
				case ExitButton.NoCancel:
				case ExitButton.NoCancelSkip:
				{
					blExitWrite = ((dialogreturn == System.Windows.Forms.DialogResult.No) || (dialogreturn == System.Windows.Forms.DialogResult.Cancel));
					break;
				}
			}

			if (blExitWrite == true)
			{
				// Cancel gets its own status, and every other recorded answer, including OK or
				// Yes, is stored as "fail". The answer is appended to the caller's text; for
				// example, "scan" becomes "scan (Cancel)". FileSet forces the write, replacing an
				// earlier file.
				string szStatus = "fail";
				if (dialogreturn == System.Windows.Forms.DialogResult.Cancel)
				{
					szStatus = "canceldrvlet";
				}
				a_szExitStatus += " (" + dialogreturn.ToString() + ")";
				MessageBoxExit.FileSet(szStatus, a_szExitStatus, a_szText);
			}

			return dialogreturn;
		}

		public enum ButtonText
		{
			Ok,
			Cancel,
			Yes,
			No,
			Abort,
			Retry,
			Ignore,
		}

		/// <summary>
		/// Controls both suppression and recording in ShowInternal. A Skip suffix adds suppression
		/// when an exit message already exists, and ExitForce records but is never suppressed.
		/// </summary>
		public enum ExitButton
		{
			None,
			Exit,
			ExitForce,
			Yes,
			YesSkip,
			No,
			NoSkip,
			Cancel,
			CancelSkip,
			NoCancel,
			NoCancelSkip,
		}
	}
}

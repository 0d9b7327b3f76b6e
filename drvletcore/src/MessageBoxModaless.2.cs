/*
 * Shows one message box at a time without blocking the caller. Each Show variant goes through
 * ShowInternal, which closes any box already open, packs the arguments into a FormData and starts
 * a new thread that runs the dialog. The static fields hold the current thread, form, result and
 * callback. The ManualResetEvent is reset before each thread starts and set once the box appears
 * or is skipped. When the dialog ends on its own, the callback receives the DialogResult on the
 * box's thread; a box closed through Hide reports nothing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace drvletcore
{
	public class MessageBoxModaless
	{
		public static void Show(string a_szText, DelegateButtonPressed a_delegatebuttonpressed, MessageBoxButtons a_messageboxbuttons = MessageBoxButtons.OK, MessageBoxIcon a_messageboxicon = MessageBoxIcon.None, MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1, string a_szCaption = null)
		{
			ShowInternal(a_szText, a_delegatebuttonpressed, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption, null);
		}

		public static void Show(Control a_controlParent, string a_szText, DelegateButtonPressed a_delegatebuttonpressed, MessageBoxButtons a_messageboxbuttons = MessageBoxButtons.OK, MessageBoxIcon a_messageboxicon = MessageBoxIcon.None, MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1, string a_szCaption = null)
		{
			ShowInternal(a_szText, a_delegatebuttonpressed, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption, a_controlParent);
		}

		public static void ShowErrorUi(Control a_controlParent, string a_szText, DelegateButtonPressed a_delegatebuttonpressed, string a_szCaption = null)
		{
			ShowInternal(a_szText, a_delegatebuttonpressed, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, a_szCaption, a_controlParent);
		}

		public static void ShowRetryCancel(Control a_controlParent, string a_szText, DelegateButtonPressed a_delegatebuttonpressed, bool a_blDefaultCancel = true, MessageBoxIcon a_messageboxicon = MessageBoxIcon.None, string a_szCaption = null)
		{
			// With RetryCancel, Button2 is Cancel, so true makes Enter choose Cancel and false
			// makes it choose Retry.
			MessageBoxDefaultButton w_messageboxdefaultbutton = a_blDefaultCancel ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1;
			ShowInternal(a_szText, a_delegatebuttonpressed, MessageBoxButtons.RetryCancel, a_messageboxicon, w_messageboxdefaultbutton, a_szCaption, a_controlParent);
		}

		private static void ShowInternal(string a_szText, DelegateButtonPressed a_delegatebuttonpressed, MessageBoxButtons a_messageboxbuttons = MessageBoxButtons.OK, MessageBoxIcon a_messageboxicon = MessageBoxIcon.None, MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1, string a_szCaption = null, IWin32Window iwin32windowParent = null, IntPtr? a_intptrExternal = null)
		{
			// A new box replaces the previous one, whose callback is then never called.
			Hide();
			IntPtr w_intptr = IntPtr.Zero;

			// A parent control takes precedence over an external handle; with neither, the owner
			// handle stays IntPtr.Zero.
			if (iwin32windowParent != null)
			{
				w_intptr = iwin32windowParent.Handle;
			}
			else if (a_intptrExternal != null)
			{
				w_intptr = (IntPtr)a_intptrExternal;
			}

			var w_formdata = new FormData()
			{
				Text = a_szText,
				Caption = a_szCaption,
				Parent = w_intptr,
				Buttons = a_messageboxbuttons,
				Icon = a_messageboxicon,
				DefaultButton = a_messageboxdefaultbutton,
				ButtonPressed = a_delegatebuttonpressed
			};

			// Reset before the thread starts, so a following Hide waits for this box and not for
			// the previous box's Set.
			ms_manualreseteventShown.Reset();
			ms_thread = new Thread(UiThread);
			ms_thread.Start(w_formdata);
		}

		/// <summary>
		/// Called on the message box's own thread, not on the thread that called Show.
		/// </summary>
		public delegate void DelegateButtonPressed(DialogResult a_dialogresult);
		private class FormData
		{
			public string Caption { get; set; }
			public string Text { get; set; } = "";
			public IntPtr Parent { get; set; } = IntPtr.Zero;
			public MessageBoxButtons Buttons { get; set; }
			public MessageBoxIcon Icon { get; set; }
			public MessageBoxDefaultButton DefaultButton { get; set; }
			public DelegateButtonPressed ButtonPressed { get; set; }
		}

		public static void Hide()
		{
			if (ms_thread != null)
			{
				// Waits until the box is on screen, so its form and handle exist before Close.
				ms_manualreseteventShown.WaitOne();
				// Cleared before closing, so UiThread, which reads ms_buttonpressed after
				// ShowDialog returns, does not report a box dismissed here.
				ms_buttonpressed = null;
				// Close has to run on the thread that owns the form, so it is sent through Invoke;
				// Join then waits until UiThread has disposed the form.
				ms_messageboxform?.Invoke(new MethodInvoker(() =>
                {
                    ms_messageboxform.Close();
                }));
				ms_thread?.Join();
				ms_thread = null;
			}
		}

        #region vars

		/// <summary>
		/// Volatile because both the calling thread and the UI thread write it.
		/// </summary>
		private static volatile Thread ms_thread = null;
		private static MessageBoxForm ms_messageboxform = null;
		private static DialogResult ms_dialogresult = DialogResult.None;
		private static DelegateButtonPressed ms_buttonpressed = null;
		private static readonly ManualResetEvent ms_manualreseteventShown = new ManualResetEvent(false);

        #endregion // vars
		
		private static void UiThread(Object a_object)
		{
			var w_formdata = (a_object as FormData) ?? new FormData();

			// When the variable is "1", no window is created: the result is what the default
			// button would give, and the callback is not invoked.
			string w_szDisableUi = Environment.GetEnvironmentVariable("GARTEDOR_SHOWMESSAGEDISABLED") ?? "0";

			if (w_szDisableUi == "1")
			{
				ms_dialogresult = MessageBoxForm.DefaultDialogResult(w_formdata.Buttons, w_formdata.DefaultButton);

				Oslib.LogDebug($"messagebox - disabled: ({ms_dialogresult.ToString()}) {w_formdata?.Text ?? ""}");
				ms_thread = null;
				// Set here as well, so a Hide that already saw a non-null ms_thread does not block
				// forever.
				ms_manualreseteventShown.Set();
				return;
			}
			ms_buttonpressed = w_formdata.ButtonPressed;
			ms_messageboxform = new MessageBoxForm(w_formdata.Text, w_formdata.Caption, w_formdata.Buttons, w_formdata.Icon, w_formdata.DefaultButton, w_formdata.Parent, null, false);
			// Shown fires once the window is visible, releasing any Hide waiting in WaitOne.
			ms_messageboxform.Shown += (sender, args) => ms_manualreseteventShown.Set();
			// ShowDialog runs this thread's message loop until the box closes.
			ms_dialogresult = ms_messageboxform.ShowDialog();

			ms_messageboxform.Dispose();
			ms_messageboxform = null;
			ms_thread = null;

			// ms_thread is already null at this point, so calling Show from inside the callback
			// does not make Hide join this same thread.
			DelegateButtonPressed w_buttonpressed = ms_buttonpressed;
			ms_buttonpressed = null;
			if (w_buttonpressed != null) { w_buttonpressed(ms_dialogresult); }
		}
	}
}

/*
 * Shows a message box on its own background thread so the caller is not blocked, and reports the
 * pressed button through a callback. Every public Show variant passes its arguments to
 * ShowInternal, which first closes any box still open via Hide, packs the arguments into a
 * FormData and starts UiThread. UiThread runs the form's modal loop, sets a shared event once the
 * box is on screen, and after the box closes invokes the stored callback with the result. Static
 * fields hold the single current thread, form, result and callback, so only one box exists at a
 * time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore;

public class MessageBoxModaless
{
    /// <summary>
    /// Set by ShowInternal on the calling thread and cleared by the box thread itself when it
    /// finishes, hence volatile; null means no box is active.
    /// </summary>
    static private volatile System.Threading.Thread          ms_thread;
    static private          MessageBoxForm                   ms_messageboxform;
    static private          DialogResult                     ms_dialogresult;
    static private          DelegateButtonPressed            ms_buttonpressed;
    /// <summary>
    /// Set once the box is shown, or at once when display is disabled; Hide waits on it, and
    /// ShowInternal resets it before each new box.
    /// </summary>
    static private readonly System.Threading.ManualResetEvent ms_manualreseteventShown = new(false);

    public delegate void DelegateButtonPressed(DialogResult a_dialogresult);

    public static void Show(String a_szText, DelegateButtonPressed a_delegatebuttonpressed,
        MessageBoxButtons   a_messageboxbuttons       = MessageBoxButtons.OK,
        MessageBoxIcon      a_messageboxicon          = MessageBoxIcon.None,
        MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1,     
        String              a_szCaption               = null)
    {
        ShowInternal(a_szText, a_delegatebuttonpressed, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption);
    }

    public static void Show(Control a_controlParent, String a_szText, DelegateButtonPressed a_delegatebuttonpressed,
        MessageBoxButtons   a_messageboxbuttons       = MessageBoxButtons.OK,
        MessageBoxIcon      a_messageboxicon          = MessageBoxIcon.None,
        MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1,     
        String              a_szCaption               = null)
    {
        ShowInternal(a_szText, a_delegatebuttonpressed, a_messageboxbuttons, a_messageboxicon, a_messageboxdefaultbutton, a_szCaption, a_controlParent);
    } 

    public static void ShowErrorUi(Control a_controlParent, String a_szText,  DelegateButtonPressed a_delegatebuttonpressed, String a_szCaption = null)
    {
        ShowInternal(a_szText, a_delegatebuttonpressed, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, a_szCaption, a_controlParent);
    }

    public static void ShowRetryCancel(Control a_controlParent, String a_szText, DelegateButtonPressed a_delegatebuttonpressed,
        bool a_blDefaultCancel = true,  MessageBoxIcon a_messageboxicon = MessageBoxIcon.None, String a_szCaption = null)
    {
        // In RetryCancel the second button is Cancel, so the default true selects Cancel and false
        // selects Retry.
        var defaultbutton =                         MessageBoxDefaultButton.Button2;
        if (!a_blDefaultCancel)     defaultbutton = MessageBoxDefaultButton.Button1;

        ShowInternal(a_szText, a_delegatebuttonpressed, MessageBoxButtons.RetryCancel, a_messageboxicon, defaultbutton, a_szCaption, a_controlParent);
    }

    public static void Hide() 
    {
        if (ms_thread != null)
        {
            // Waits until the box is on screen, so its form and handle exist before Close.
            ms_manualreseteventShown.WaitOne();
            // Cleared before closing so that UiThread, reading it after ShowDialog returns, finds
            // null and a box closed by Hide never calls back.
            ms_buttonpressed    = null;
            ms_messageboxform?.Invoke((System.Windows.Forms.MethodInvoker)delegate { ms_messageboxform.Close(); });

            // Join blocks until the box thread has disposed the form and cleared its fields, so
            // the next box starts from a clean state.
            ms_thread?.Join();
            ms_thread           = null;
        }
    }

    static private void ShowInternal(String a_szText, DelegateButtonPressed a_delegatebuttonpressed,
        MessageBoxButtons   a_messageboxbuttons       = MessageBoxButtons.OK,
        MessageBoxIcon      a_messageboxicon          = MessageBoxIcon.None,
        MessageBoxDefaultButton a_messageboxdefaultbutton = MessageBoxDefaultButton.Button1,     
        String              a_szCaption               = null,
        IWin32Window        iwin32windowParent        = null, 
        IntPtr? a_intptrExternal                      = null)
    {
        // Closes any box still open, so a new Show replaces the previous one without firing its
        // callback.
        Hide();

        IntPtr intptr = IntPtr.Zero;

        // A parent control's handle takes precedence over an external handle; with neither, the
        // form gets IntPtr.Zero.
        if (iwin32windowParent != null) 
        {
            intptr        = iwin32windowParent.Handle;

        }
        else if (a_intptrExternal != null)
        {
             intptr        =  a_intptrExternal.Value;
        }

        var   formdata       = new FormData()
        {
            Text            =  a_szText,
            Caption         =  a_szCaption,
            Parent          =  intptr,

            Buttons         =  a_messageboxbuttons,
            Icon            =  a_messageboxicon,
            DefaultButton   =  a_messageboxdefaultbutton,

            ButtonPressed   =  a_delegatebuttonpressed
        };

        ms_manualreseteventShown.Reset();
        // The thread runs UiThread with the FormData as its start argument.
        ms_thread       = new System.Threading.Thread(UiThread!);
        ms_thread.Start(formdata);
    }

    private class FormData
    {
        public string Text { get; set; } = "";
        public string Caption { get; set; }
        public IntPtr Parent { get; set; } = IntPtr.Zero;

        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxIcon Icon { get; set; }
        public MessageBoxDefaultButton DefaultButton { get; set; }

        public DelegateButtonPressed ButtonPressed { get; set; }
    }

    private static void UiThread(Object a_object)
    {
        FormData formdata = new();

        // A null argument keeps the default FormData: empty text, no caption, a zero parent and
        // enum values of zero.
        switch (a_object)
        {
            case null:
                break;
            case FormData data:
                formdata        = data;
                break;
        }

        // When the variable equals "1" no form is created: the result is the one the default
        // button would give, it is logged, and the event is set so a waiting Hide does not block;
        // the early return skips the callback step.
        var env = Environment.GetEnvironmentVariable("GARTEDOR_SHOWMESSAGEDISABLED")??"0";
        if (env == "1")
        {
            ms_dialogresult = MessageBoxForm.DefaultDialogResult(formdata.Buttons, formdata.DefaultButton);
            Oslib.LogDebug($"messagebox - disabled: ({ms_dialogresult.ToString()}) {formdata.Text}" );
            ms_thread       = null;
            ms_manualreseteventShown.Set();
            return;
        }
        else
        {
            ms_buttonpressed     = formdata.ButtonPressed;
            ms_messageboxform    = new  MessageBoxForm(formdata.Text, formdata.Caption, 
                                                formdata.Buttons,
                                                formdata.Icon, formdata.DefaultButton, formdata.Parent, null, false);
            // Setting the event from Shown releases Hide only once the form and its window handle
            // exist, so its Invoke has a target.
            ms_messageboxform.Shown += (sender, args) => ms_manualreseteventShown.Set();


            // ShowDialog runs a message loop on this thread and blocks it until the box closes, by
            // a button or by Hide.
            ms_dialogresult      = ms_messageboxform.ShowDialog();

            ms_messageboxform.Dispose();
            ms_messageboxform       = null;
            ms_thread               = null;
        }

        // Copies and clears the shared delegate so it runs once, on this box thread rather than
        // the caller's.
        var buttonpressed    = ms_buttonpressed;
        ms_buttonpressed     = null;
        buttonpressed?.Invoke(ms_dialogresult);
    }
}

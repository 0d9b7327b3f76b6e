/*
 * Shows a text notice on a worker thread of its own, so the caller keeps running while the notice
 * is up. Show first runs Hide, then starts UiThread with a FormData that carries the text, the
 * caption and an optional owner window. UiThread builds the form and blocks in ShowDialog until
 * Hide closes it. The statics ms_thread and ms_formmessage are shared by the calling thread and
 * the worker, and UiThread clears them once the form ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace drvletcore;

/// <summary>
/// A notice window without buttons or a close box, so it goes away only through Hide or a newer
/// Show. Only one exists at a time.
/// </summary>
public class MessageModaless : FormCore
{
    /// <summary>
    /// Volatile because Hide reads and clears it on the calling thread, while UiThread also clears
    /// it on the worker.
    /// </summary>
    static private volatile System.Threading.Thread          ms_thread;
    static private          MessageModaless                  ms_formmessage;
    private IContainer components;

    public CoreControlLabel m_corecontrollabelMessage;
    private TableLayoutPanel m_tablelayoutpanelMain;
    private Panel            m_panelDividerTop;


    public MessageModaless()
    {
        InitializeComponent();
    }


    public static void Show(String a_szText, string a_szCaption = null,  IWin32Window a_win32windowParent = null)
    {
        // Closes any earlier notice so the single static form and thread are free.
        Hide();

        // A null caption falls back to FormResources.MessageBoxCaption, and a null parent leaves
        // the form without an owner in UiThread.
        var formdata   = new FormData()
            { Text = a_szText, Caption = a_szCaption ?? FormResources.MessageBoxCaption, Parent = a_win32windowParent };

        ms_thread       = new System.Threading.Thread(UiThread!);
        ms_thread.Start(formdata);
    }

    public static void Hide() 
    {
        if (ms_thread != null)
        {
            // A notice asked to close before its form is up would be shown after the close and
            // never end, so the close waits until the form is shown.
            while (ms_thread.IsAlive && (ms_formmessage == null || !ms_formmessage.IsHandleCreated || !ms_formmessage.Visible))
            {
                System.Threading.Thread.Sleep(10);
            }

            // Marshalled to the form's thread; Invoke returns after Close has run there.
            ms_formmessage?.Invoke((System.Windows.Forms.MethodInvoker)delegate { ms_formmessage.Close(); });

            // Waits until UiThread has disposed the form and cleared the statics.
            ms_thread?.Join();
            ms_thread           = null;
        }
    }

    private class FormData
    {
        public string Text { get; set; } = "";
        public string Caption { get; set; } = "";
        public IWin32Window Parent { get; set; }
    }


    private void FormMessage_Shown(object sender, EventArgs e)
    {
        // Runs once the form is on screen, which is also what the wait loop in Hide checks for
        // through Visible.
        FormCenter.OnDesktop(this);
    }

    private static void UiThread(Object a_object)
    {
        IWin32Window win32 = null;

        // Created on this thread, which owns its handle; that is why Hide has to use Invoke.
        ms_formmessage      = new MessageModaless();

        switch (a_object)
        {
            // no parameters
            case null:
                break;

            // FormData variant
            case FormData data:
                ms_formmessage.Text = data.Caption;
                ms_formmessage.m_corecontrollabelMessage.Text = data.Text;
                win32               = data.Parent;

                break;
        }

        if (win32 != null)
        {
            // ShowDialog runs this thread's message loop and only returns after Close, so the
            // cleanup below runs once the notice is gone.
            ms_formmessage.ShowDialog(win32);
        }
        else
        {
            ms_formmessage.ShowDialog();
        }

        ms_formmessage.Dispose();
        ms_formmessage      = null;
        ms_thread           = null;    

    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a one-column table with a 2-pixel divider row on top and the message label filling
    /// the row below it.
    /// </summary>
    private void InitializeComponent()
    {
        this.m_corecontrollabelMessage = new CoreControlLabel();
            this.m_tablelayoutpanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_panelDividerTop = new System.Windows.Forms.Panel();
            this.m_tablelayoutpanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_corecontrollabelMessage
            // 
            this.m_corecontrollabelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_corecontrollabelMessage.Location = new System.Drawing.Point(8, 10);
            this.m_corecontrollabelMessage.Margin = new System.Windows.Forms.Padding(8);
            this.m_corecontrollabelMessage.Name = "m_corecontrollabelMessage";
            this.m_corecontrollabelMessage.Size = new System.Drawing.Size(567, 121);
            this.m_corecontrollabelMessage.TabIndex = 1;
            this.m_corecontrollabelMessage.Text = "label1";
            // 
            // m_tablelayoutpanelMain
            // 
            this.m_tablelayoutpanelMain.AutoSize = true;
            this.m_tablelayoutpanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelMain.BackColor = System.Drawing.SystemColors.Window;
            this.m_tablelayoutpanelMain.ColumnCount = 1;
            this.m_tablelayoutpanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelMain.Controls.Add(this.m_panelDividerTop, 0, 0);
            this.m_tablelayoutpanelMain.Controls.Add(this.m_corecontrollabelMessage, 0, 1);
            this.m_tablelayoutpanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tablelayoutpanelMain.Location = new System.Drawing.Point(0, 0);
            this.m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
            this.m_tablelayoutpanelMain.RowCount = 2;
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMain.Size = new System.Drawing.Size(583, 139);
            this.m_tablelayoutpanelMain.TabIndex = 0;
            // 
            // m_panelDividerTop
            // 
            this.m_panelDividerTop.AutoSize = true;
            this.m_panelDividerTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_panelDividerTop.BackColor = System.Drawing.SystemColors.Control;
            this.m_panelDividerTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panelDividerTop.Location = new System.Drawing.Point(0, 0);
            this.m_panelDividerTop.Margin = new System.Windows.Forms.Padding(0);
            this.m_panelDividerTop.Name = "m_panelDividerTop";
            this.m_panelDividerTop.Size = new System.Drawing.Size(583, 2);
            this.m_panelDividerTop.TabIndex = 0;
            // 
            // MessageModaless
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(583, 139);
            this.ControlBox = false;
            this.Controls.Add(this.m_tablelayoutpanelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageModaless";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FormMessage";
            this.Shown += new System.EventHandler(FormMessage_Shown);
            this.m_tablelayoutpanelMain.ResumeLayout(false);
            this.m_tablelayoutpanelMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
    }
}

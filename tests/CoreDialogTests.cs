/*
 * Tests the core's message boxes. The modeless box is found among Application.OpenForms and read
 * through Control.Invoke, so its controls are touched only on the thread that owns them. The press
 * is reported back through a callback and an event. The second test sets
 * GARTEDOR_SHOWMESSAGEDISABLED so boxes answer without being shown, and checks which default
 * button each answer comes from.
 */
using System.Windows.Forms;
using drvletcore;
using Xunit;
using MessageBox = drvletcore.MessageBox;

namespace Suite.Tests;

/// <summary>
/// drvletcore: the core's dialogs and its string table.
/// </summary>
public class CoreDialogTests
{
    /// <summary>
    /// Invoke runs the function on the thread owning the control's handle and returns its result as
    /// object, hence the cast.
    /// </summary>
    private static T OnUi<T>(Control a_control, Func<T> a_func)
    {
        return (T)a_control.Invoke(a_func);
    }

    [Fact]
    public void ModelessMessageBoxShowsTextAndButtonsAndReportsThePress()
    {
        using DataRoot dataroot = new DataRoot();
        DialogResult dialogresultPressed = DialogResult.None;
        using ManualResetEvent manualreseteventPressed = new ManualResetEvent(false);
        // The callback runs off the test thread, so it signals the event that the test waits on.
        MessageBoxModaless.ShowRetryCancel(null, "The cover is open.", a_dialogresult =>
        {
            dialogresultPressed = a_dialogresult;
            manualreseteventPressed.Set();
        }, true, MessageBoxIcon.Warning, "Scanner");

        Form form = null;
        // Polls up to 200 times, 50 ms apart (about 10 seconds), for a form that has a handle and
        // is visible.
        for (int i = 0; i < 200 && form == null; i++)
        {
            Thread.Sleep(50);
            form = Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(a_form => a_form.IsHandleCreated && a_form.Visible);
        }
        Assert.NotNull(form);
        Assert.Equal("Scanner", OnUi(form, () => form.Text));
        Assert.Equal("The cover is open.", OnUi(form, () => form.Controls.Find("m_corecontrollabelText", true)[0].Text));
        // Flatten reaches buttons nested at any depth, and sorting by Left gives their
        // left-to-right order on screen.
        Assert.Equal(new[] { "Retry", "Cancel" }, OnUi(form, () => form.Controls.OfType<Control>().SelectMany(Flatten).OfType<Button>().OrderBy(a_button => a_button.Left).Select(a_button => a_button.Text).ToArray()));
        // Cancel is the default button unless asked otherwise.
        Assert.Equal("Cancel", OnUi(form, () => ((Button)form.AcceptButton).Text));

        // PerformClick is run on the form's own thread through Invoke.
        form.Invoke(new Action(() => ((Button)form.Controls.Find("m_corecontrolbuttonRetry", true)[0]).PerformClick()));
        Assert.True(manualreseteventPressed.WaitOne(10000));
        Assert.Equal(DialogResult.Retry, dialogresultPressed);
        // Hide closes the modeless box once the press has been checked.
        MessageBoxModaless.Hide();
    }

    /// <summary>
    /// Depth-first: the control itself, then each child's subtree in Controls order.
    /// </summary>
    private static IEnumerable<Control> Flatten(Control a_control)
    {
        return new[] { a_control }.Concat(a_control.Controls.OfType<Control>().SelectMany(Flatten));
    }

    [Fact]
    public void SuppressedMessageBoxAnswersWithTheDefaultButton()
    {
        using DataRoot dataroot = new DataRoot();
        // The variable is process-wide; the finally block clears it so later tests show boxes
        // again.
        Environment.SetEnvironmentVariable("GARTEDOR_SHOWMESSAGEDISABLED", "1");
        try
        {
            Assert.Equal(DialogResult.No, MessageBox.ShowYesNo("Delete?"));
            // Button2 of Abort/Retry/Ignore is Retry.
            Assert.Equal(DialogResult.Retry, MessageBoxForm.DefaultDialogResult(MessageBoxButtons.AbortRetryIgnore, MessageBoxDefaultButton.Button2));
            // Button3 does not exist for OK alone, and the answer is still OK.
            Assert.Equal(DialogResult.OK, MessageBoxForm.DefaultDialogResult(MessageBoxButtons.OK, MessageBoxDefaultButton.Button3));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GARTEDOR_SHOWMESSAGEDISABLED", null);
        }
    }
}

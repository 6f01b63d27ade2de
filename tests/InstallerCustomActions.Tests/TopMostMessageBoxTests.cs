/*
 * Checks that TopMostMessageBox.Show returns OK when OK is pressed and that the box is top-most
 * while it is shown. A second thread polls the open forms until one has the test caption, then
 * records TopMost on the box's own thread and clicks OK, which lets Show return.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OrbitReader20.Install;
using Xunit;

public class TopMostMessageBoxTests
{
    [Fact]
    public void PressingOkReturnsOkFromATopMostBox()
    {
        bool topMost = false;
        // Show blocks until a button is pressed, so another thread finds the box and presses OK.
        var presser = new Thread(() =>
        {
            Form box = null;
            while (box == null)
            {
                Thread.Sleep(200);
                // The caption is the lookup key, so it must match the one passed to Show below.
                box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "Installer test");
            }
            // BeginInvoke runs the read and the click on the thread that owns the box, as WinForms
            // controls require.
            box.BeginInvoke((Action)(() =>
            {
                topMost = box.TopMost;
                box.Controls.OfType<Button>().Single(button => button.Text == "OK").PerformClick();
            }));
        });
        presser.Start();

        Assert.Equal(DialogResult.OK, InstallerCustomActions.TopMostMessageBox.Show("Driver installed.", "Installer test"));
        // topMost was set before the click that ended Show, so by the time Show returns it holds
        // the box's value.
        Assert.True(topMost);
    }
}

/*
 * Opens the debug window on its own STA thread with a message loop, then writes a traffic line
 * from the test thread. It polls the window's first control until that text appears.
 * DisplayFactAttribute skips the test when no X display is set.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DaldeLor.Tests
{
    // Opens real WinForms windows, so it runs only with a display (.ci/run gives it Xvfb).
    [Trait("Category", "Display")]
    public class DebugWindowTests
    {
        [DisplayFact]
        public void TheDebugWindowShowsTrafficLinesFromAnyThread()
        {
            var opened = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                Debuger.SharedDebuger().OpenDebug();
                opened.Set();
                Application.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(opened.WaitOne(10000));
            DebugWindow window = Application.OpenForms.OfType<DebugWindow>().Single();

            Debuger.SharedDebuger().StreamOutput("DATA OUT: AA-55-00-FF-02-FF-FF", DebugType.DebugError);

            // Controls can only be read on the thread that owns them, so the text is fetched
            // through Invoke.
            Func<string> text = () => (string)window.Invoke(new Func<string>(() => window.Controls[0].Text));
            DeviceSession.Wait(() => text().Contains("DATA OUT: AA-55-00-FF-02-FF-FF"));
            // Closing the window and exiting the loop on the UI thread lets the thread end, so
            // Join can return.
            window.Invoke(new Action(() => { window.Close(); Application.ExitThread(); }));
            ui.Join(5000);
        }
    }

    public sealed class DisplayFactAttribute : FactAttribute
    {
        public DisplayFactAttribute()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                Skip = "needs a display, as .ci/run gives it with xvfb-run";
        }
    }
}

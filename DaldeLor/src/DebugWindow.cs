/*
 * Shows device traffic in a dark, read-only log window. StringOutput appends one coloured line per
 * call and may be called from any thread. Closing the window raises closingEvent with the window
 * as source, so the owner can react.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeLor
{
    public enum DebugType
    {
        DebugNormal,
        DebugInfo,
        DebugWarning,
        DebugError,
        JSON
    }

    public delegate void DebugerWindowClosing(object source);

    // Log window of the device traffic that Debuger opens; lines may come from any thread.
    public class DebugWindow : Form
    {
        private RichTextBox logBox;

        public event DebugerWindowClosing closingEvent;

        public DebugWindow()
        {
            Text = "Debug";
            Size = new Size(800, 600);
            logBox = new RichTextBox();
            logBox.Dock = DockStyle.Fill;
            logBox.ReadOnly = true;
            logBox.BackColor = Color.FromArgb(40, 40, 40);
            Controls.Add(logBox);
            // Fires on FormClosing, before the form is disposed. Handlers get the window itself as
            // source.
            FormClosing += (sender, e) => closingEvent?.Invoke(this);
        }

        public void StringOutput(string text, Color color)
        {
            // Text that arrives after the window is disposed is dropped silently.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                // Calls from other threads are queued to the UI thread with BeginInvoke, so the
                // caller does not wait for the append.
                BeginInvoke(new Action<string, Color>(StringOutput), text, color);
                return;
            }
            // The selection moves to the end first, so SelectionColor applies only to the text
            // appended next.
            logBox.SelectionStart = logBox.TextLength;
            logBox.SelectionColor = color;
            logBox.AppendText(text + Environment.NewLine);
            logBox.ScrollToCaret();
        }
    }
}

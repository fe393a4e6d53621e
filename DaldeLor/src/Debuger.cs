/*
 * Keeps one shared debug window and routes text to it. SharedDebuger lazily creates the single
 * instance, and OpenDebug shows a fresh window each time it is called. The StreamOutput overloads
 * pick a color for a message and hand it to the window. When the window raises its closing event
 * the reference is cleared, so output sent while no window is open is dropped rather than queued.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace DaldeLor
{
    /// <summary>
    /// Debugger class
    /// </summary>
    public class Debuger
    {
        /// <summary>
        /// Created on the first call to SharedDebuger; nothing here resets it afterwards.
        /// </summary>
        private static Debuger instance = null;

        private DebugWindow myWindow;

        public static Debuger SharedDebuger()
        {
            if(instance == null)
                instance = new Debuger();
            return instance;
        }

        /// <summary>
        /// Calling this while a window is open closes that window and opens a new one, so at most
        /// one window is tracked.
        /// </summary>
        public void OpenDebug()
        {
            if (myWindow == null)
            {
                //First initialization 
                this.myWindow = new DebugWindow();
                myWindow.closingEvent+=new DebugerWindowClosing(MyWindow_closingEvent);
                this.myWindow.Show();
            }
            else
            {
                // Unsubscribing before Close keeps the old window's closing event from calling
                // back into this instance.
                this.myWindow.closingEvent -= new DebugerWindowClosing(MyWindow_closingEvent);
                this.myWindow.Close();
                this.myWindow = new DebugWindow();
                myWindow.closingEvent += new DebugerWindowClosing(MyWindow_closingEvent);
                this.myWindow.Show();
            }
        }

        /// <summary>
        /// Clearing the reference makes both StreamOutput overloads skip output until OpenDebug
        /// runs again.
        /// </summary>
        private void MyWindow_closingEvent(Object source)
        {
            this.myWindow = null;
        }

        public void StreamOutput(String output,DebugType type)
        {
            if (this.myWindow != null)
                 {
                     Color fColor;
                     switch (type)
                     {
                         case DebugType.DebugNormal:
                             fColor = System.Drawing.Color.Black;
                             break;

                         case DebugType.DebugInfo:
                             fColor = System.Drawing.Color.Green;
                             break;

                         case DebugType.DebugWarning:
                             fColor = System.Drawing.Color.Yellow;
                             break;

                         case DebugType.DebugError:
                             fColor = System.Drawing.Color.Red;
                             break;

                         // Any other DebugType value falls back to black, the same as DebugNormal.
                         default:
                            fColor = System.Drawing.Color.Black;
                            break;
                     }
                      
                     this.myWindow.StringOutput(output, fColor);
                 }
        }

        /// <summary>
        /// Without a type, text is written in white rather than the black used for DebugNormal.
        /// </summary>
        public void StreamOutput(String output)
        {
            if (this.myWindow != null)
                this.myWindow.StringOutput(output, System.Drawing.Color.White);
        }
    }
}

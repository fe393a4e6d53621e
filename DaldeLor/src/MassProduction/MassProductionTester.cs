/*
 * Keeps one lazily created tester that opens at most one manual test window at a time; the
 * window's closing event clears the stored reference, so a later open call builds a fresh window.
 */
using DaldeLor.Logic;
using System;

namespace DaldeLor.MassProduction
{
    class MassProductionTester
    {
        private static MassProductionTester instance = null;

        private ManualMassProductionWindow myWindow;

        public static MassProductionTester SharedMassProductionTester()
        {
            if (instance == null)
                instance = new MassProductionTester();
            return instance;
        }

        public void OpenManualMassProduction()
        {
            if (myWindow == null)
            {
                myWindow = new ManualMassProductionWindow();
                myWindow.closingEvent += new ManualMassProductionWindowClosing(MyWindow_closingEvent);
                myWindow.Show();
                // Forces the window handle if Show did not create it, since the window's device
                // event handler needs a handle for Invoke.
                if (!myWindow.IsHandleCreated)
                    myWindow.CreateControl();
            }
        }

        private void MyWindow_closingEvent(object source)
        {
            Console.WriteLine("Chiudo la finestra");
            myWindow = null;
        }
    }
}

/*
 * Keeps one shared tester that opens at most one manual production window; the window's closing
 * event clears the stored reference, so a later call opens a new window.
 */
using System;
using DaldeLor.Logic;
using DaldeLor.Logic.Inputs;
using DaldeLor.Logic.Connection;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace ELTETO.MassProduction
{
    class MassProductionTester
    {
        private static MassProductionTester instance = null;
        private ManualMassProductionWindow myWindow;

        // singleton
        public static MassProductionTester SharedMassProductionTester()
        {
            if (instance == null)
                instance = new MassProductionTester();
            return instance;
        }

        public void OpenManualMassProduction()
        {

            // A call while the window is open does nothing, so a second window is never created.
            if (myWindow == null)
            {
                myWindow = new ManualMassProductionWindow();
                myWindow.closingEvent += MyWindow_closingEvent;
                myWindow.Show();
            }
        }

        /// <summary>
        /// Clearing the reference lets OpenManualMassProduction create a new window next time.
        /// </summary>
        private void MyWindow_closingEvent(object source)
        {
            System.Console.WriteLine("Chiudo la finestra");
            myWindow = null;
        }

        public MassProductionTester()
        {

        }
    }
}

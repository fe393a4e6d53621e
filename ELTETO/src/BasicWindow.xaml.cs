/*
 * Loads the XAML layout when constructed, and raises closingEvent when the window starts to close,
 * so subscribed windows run their own handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;

namespace ELTETO
{
    /// <summary>
    /// Interaction logic for BasicWindow.xaml
    /// </summary>
    public partial class BasicWindow : Window
    {
        public event BasicWindowClosing closingEvent = null; // allow the component windows to register their close event

        public BasicWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With no subscribers nothing is raised, and e.Cancel is never set here, so closing
            // always goes ahead.
            if (closingEvent != null)
                closingEvent();
        }
    }
}

/*
 * Draws a title over a background image whose picture and text colour depend on the button state,
 * and raises clickEvent on left mouse release unless the button is disabled. Setting State or
 * Title, and any theme change reported by ThemeMonitor while the control is loaded, all go through
 * updateButton, which rebuilds the brush and image. The theme handler is added on Loaded and
 * removed on Unloaded, so an unloaded button is not redrawn on theme changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DaldeLor;
using DaldeLor.Help;

namespace ELTETO.Graphic
{

    /// <summary>
    /// Interaction logic for BasicButton.xaml
    /// </summary>
    public partial class BasicButton : UserControl
    {
        public event BasicButtonClickEvent clickEvent;

        /// <summary>
        /// The constructor never calls updateButton, so nothing is drawn until State or Title is
        /// set or the theme changes.
        /// </summary>
        private ButtonState buttonState = ButtonState.NotSelected;
        private string buttonTitle = null;

        public BasicButton()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ThemeMonitor.GetInstance().changeEvent += new ThemeDidChange(BasicButton_changeEvent);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing by method group works because delegate equality matches the handler added
            // in UserControl_Loaded.
            ThemeMonitor.GetInstance().changeEvent -= BasicButton_changeEvent;
        }


        public ButtonState State
        {
            set
            {
                buttonState = value;
                updateButton();
            }

            get
            {
                return buttonState;
            }
        }

        public string Title
        {
            set
            {
                buttonTitle = value;
                updateButton();
            }

            get
            {
                return buttonTitle;
            }
        }

        private void updateButton()
        {
            if (buttonState == ButtonState.Selected)
            {
                titleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorLightBlue);
                backgroundImage.Source = new BitmapImage(new Uri("/Resources/basic_button_selected.png", UriKind.Relative));
            }
            else if (buttonState == ButtonState.NotSelected)
            {
                titleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontActiviItem);
                string theme = ThemeMonitor.GetInstance().stringCurrentTheme();
                // Only the not-selected image follows the theme: the theme string goes between the
                // base name and ".png", while the selected image is fixed.
                backgroundImage.Source = new BitmapImage(new Uri("/Resources/basic_button_not_selected" + theme + ".png", UriKind.Relative));
            }
            else
            {
                // Every state other than Selected and NotSelected lands here, reusing the themed
                // image but with the inactive font colour.
                titleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNotActiviItem);
                string theme = ThemeMonitor.GetInstance().stringCurrentTheme();
                backgroundImage.Source = new BitmapImage(new Uri("/Resources/basic_button_not_selected" + theme + ".png", UriKind.Relative));
            }

            // A null title is shown as empty text, so clearing Title blanks the label.
            if (buttonTitle != null)
                titleTextBlock.Text = buttonTitle;
            else
                titleTextBlock.Text = "";
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Disabled buttons ignore clicks, and nothing is raised when there are no subscribers.
            if (clickEvent != null && buttonState != ButtonState.Disabled)
                clickEvent(this);
        }

        private void BasicButton_changeEvent()
        {
            updateButton();
        }
    }
}

/*
 * Draws a rounded button whose background image, title colour and icon opacity follow a three-way
 * ButtonState and the current theme, and raises clickEvent on left-button release unless the
 * button is disabled. State, Title, setIconForState and every theme change all lead to
 * updateButton, which rebuilds the visuals from the stored fields. The theme subscription is added
 * on Loaded and removed on Unloaded, so the button follows theme changes only while it is in the
 * visual tree.
 */
using DaldeLor.Help;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using DaldeLor;

namespace ELTETO.Graphic
{
    /// <summary>
    /// Interaction logic for RoundedButton.xaml
    /// </summary>
    public partial class RoundedButton : UserControl
    {
        public event RoundedButtonClickEvent clickEvent = null;

        ButtonState buttonState;
        string buttonTitle = null;

        BitmapImage iconSelected = null;
        BitmapImage iconNotSelected = null;

        public RoundedButton()
        {
            InitializeComponent();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ThemeMonitor.GetInstance().changeEvent += RoundedButton_changeEvent;
            // The title font scales with the laid-out height, for example 31 px gives a font size
            // of 10. It is skipped while the height is still 0.
            if(ActualHeight > 0) titleTextBlock.FontSize = ActualHeight / 3.1;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps the ThemeMonitor singleton from holding a reference to an
            // unloaded button and refreshing it.
            ThemeMonitor.GetInstance().changeEvent -= RoundedButton_changeEvent;
        }

        public ButtonState State
        {
            get { return buttonState; }
            set { buttonState = value; updateButton(); }
        }
        public string Title
        {
            get { return buttonTitle; }
            set { buttonTitle = value; titleTextBlock.Text = buttonTitle; updateButton(); }
        }

        /// <summary>
        /// There are only NotSelected and Selected icon slots. Passing Disabled stores nothing but
        /// still refreshes the button, and a disabled button shows the NotSelected icon at 0.2
        /// opacity.
        /// </summary>
        public void setIconForState(BitmapImage icon, ButtonState state)
        {
            switch(state)
            {
                case ButtonState.NotSelected:
                    iconNotSelected = icon;
                    break;

                case ButtonState.Selected:
                    iconSelected = icon;
                    break;
            }

            updateButton();
        }

        private void updateButton()
        {
            // Icons change only on untitled buttons. Once a title is set, the icon image keeps
            // whatever source it last had.
            if(buttonTitle == null) iconImage.Source = buttonState == ButtonState.Selected? iconSelected : iconNotSelected;

            if (buttonState == ButtonState.Selected)
            {
                titleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorLightBlue);
                backgroundImage.Source = new BitmapImage(new Uri("/Resources/rounded_button_selected.png", UriKind.Relative));
                iconImage.Opacity = 1f;
            }
            else
            {
                if (buttonState == ButtonState.NotSelected)
                {
                    titleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontActiviItem);
                    iconImage.Opacity = 1f;
                }
                else
                {
                    titleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNotActiviItem);
                    iconImage.Opacity = 0.2f;
                }

                // Only the non-selected and disabled backgrounds carry the theme suffix; the
                // selected background is the same in every theme.
                string themeString = ThemeMonitor.GetInstance().stringCurrentTheme();
                backgroundImage.Source = new BitmapImage(new Uri("/Resources/rounded_button_not_selected" + themeString + ".png", UriKind.Relative));
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A disabled button swallows clicks, so handlers never see them.
            if (clickEvent != null && buttonState != ButtonState.Disabled) clickEvent(this);
        }

        private void RoundedButton_changeEvent()
        {
            updateButton();
        }

    }
}

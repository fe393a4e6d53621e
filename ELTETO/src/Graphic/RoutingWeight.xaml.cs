/*
 * Holds an integer weight shown in a text box and keeps it within 0..upperLimit while it is
 * changed by typing, by the plus and minus images, or by the mouse wheel. Hovering shows the plus
 * and minus images and focuses and selects the text. Leaving hides them, drops keyboard focus and
 * commits the typed text through parseValue. Single clicks, press-and-hold repeats and wheel
 * notches go through countUp and countDown. These paths raise valueChangeEvent only when the
 * stored weight actually changes, while setting Weight from code refreshes the display without
 * raising it.
 */
using DaldeLor;
using DaldeLor.Help;
using System;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ELTETO.Graphic
{
    public partial class RoutingWeight : UserControl
    {
        public event RoutingWeightValueChange valueChangeEvent = null;

        /// <summary>
        /// The committed value. The text box may hold uncommitted typing until parseValue runs.
        /// </summary>
        int weight = 0;
        /// <summary>
        /// Upper bound used by parseValue, countUp and the plus image's off look.
        /// </summary>
        int upperLimit = 100;

        public RoutingWeight()
        {
            InitializeComponent();

            weightTextBox.SelectionBrush = new SolidColorBrush(Constants.kEltarenColorLightBlue);

            // Shows the initial 0 and picks the minus-off image before the control is first
            // displayed.
            updateText();
            updateButtons();
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            backgroundImage.Visibility = Visibility.Visible;
            backgroundCenterImage.Visibility = Visibility.Hidden;
            minusImage.Visibility = Visibility.Visible;
            plusImage.Visibility = Visibility.Visible;

            weightTextBox.Foreground = new SolidColorBrush(Constants.kEltarenColorLightBlue);
            // Focusing and selecting all means the first keystroke replaces the whole value.
            weightTextBox.Focus();
            weightTextBox.SelectAll();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            backgroundImage.Visibility = Visibility.Hidden;
            backgroundCenterImage.Visibility = Visibility.Visible;
            minusImage.Visibility = Visibility.Hidden;
            plusImage.Visibility = Visibility.Hidden;
            weightTextBox.Foreground = new SolidColorBrush(Constants.kEltarenColorFontActiviItem);
            Keyboard.ClearFocus();
            // Leaving the control commits whatever was typed, alongside the Return key.
            parseValue();
        }

        public int Weight
        {
            get { return weight; }
            // Does not raise valueChangeEvent, so callers can set the value without it echoing
            // back as a change.
            set
            {
                weight = value;

                if (weight > 100) weight = 100;
                if (weight < 0) weight = 0;

                updateText();
                updateButtons();
            }
        }
        public int UpperLimit
        {
            get { return upperLimit; }
            set { upperLimit = value; }
        }

        private void updateText()
        {
            weightTextBox.Text = weight.ToString();
        }

        private void updateButtons()
        {
            // Minus looks off at 0 and plus looks off exactly at upperLimit. Only the images
            // change; clicks at the bounds still run but do nothing, because countDown and countUp
            // clamp.
            minusImage.Source = weight == 0 ? new BitmapImage(new Uri("/Resources/minus_weight_off.png", UriKind.Relative)) : new BitmapImage(new Uri("/Resources/minus_weight_on.png", UriKind.Relative));
            plusImage.Source = weight == upperLimit ? new BitmapImage(new Uri("/Resources/plus_weight_off.png", UriKind.Relative)) : new BitmapImage(new Uri("/Resources/plus_weight_on.png", UriKind.Relative));
        }

        private void weightTextBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            weightTextBox.Foreground = new SolidColorBrush(Constants.kEltarenColorLightBlue);
            weightTextBox.SelectAll();
        }

        private void weightTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void weightTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            weightTextBox.Foreground = new SolidColorBrush(Constants.kEltarenColorFontActiviItem);
            parseValue();
        }

        void numericTextBoxInput(object sender, TextCompositionEventArgs e)
        {
            Console.WriteLine("char " + e.Text);
            Regex regex = new Regex(@"^\d[0-9]*$");
            // Handled = true cancels the input, so only all-digit chunks reach the box and signs,
            // letters and separators are dropped as typed.
            if ((regex.IsMatch(e.Text) == true) && ((e.Text != ".") || (((TextBox)sender).Text.Contains(e.Text) == false)))
            {
                Console.WriteLine("false");
                Console.WriteLine("text " + ((TextBox)sender).Text);
                e.Handled = false;

            }
            else
            {
                Console.WriteLine("true");
                e.Handled = true;
            }
        }


        private void weightTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine("KeyDown " + e.Key);
            // Return commits the value without the pointer having to leave the control.
            if(e.Key == Key.Return)
            {
                parseValue();
            }
        }


        /// <summary>
        /// Empty text becomes 0. Text that int.TryParse rejects, such as more digits than an int
        /// holds, keeps the old weight. The result is clamped, so typing 250 with a limit of 100
        /// commits 100.
        /// </summary>
        private void parseValue()
        {
            string strText = weightTextBox.Text.Trim();
            int newWeight;
            if (strText.Length == 0) newWeight = 0;
            else if (!int.TryParse(strText, out newWeight)) newWeight = weight;
            if (newWeight > upperLimit) newWeight = upperLimit;
            if (newWeight < 0) newWeight = 0;

            if (weight != newWeight)
            {
                weight = newWeight;
                updateText();
                updateButtons();
                if (valueChangeEvent != null) valueChangeEvent(this);
            }
            else
            {
                // The text is rewritten even when the value is unchanged, so input such as 007
                // with a weight of 7 is shown again as 7.
                updateText();
                updateButtons();
            }
        }


        private void countDown(int delta)
        {
            DispatcherPriority myPriority = DispatcherPriority.Normal;

            // The hold timer's Elapsed event fires off the UI thread, and the text box and images
            // may only be touched on the UI thread, so the update is marshalled through the
            // Dispatcher.
            this.Dispatcher.Invoke(myPriority, (Action)(() =>
            {
                // Floors at 0, so at weight 0 a step down changes nothing and raises no event.
                int newWeight = weight - delta >= 0 ? weight - delta : 0;
                if (newWeight != weight)
                {
                    weight = newWeight;
                    updateText();
                    updateButtons();
                    if (valueChangeEvent != null) valueChangeEvent(this);
                } 
            }));

        }

        private void countUp(int delta)
        {
            DispatcherPriority myPriority = DispatcherPriority.Normal;
            this.Dispatcher.Invoke(myPriority, (Action)(() =>
            {
                // Caps at upperLimit, for example weight 99 plus 1 with a limit of 99 stays 99.
                int newWeight = (weight + delta <= upperLimit) ? (weight + delta) : upperLimit;
                if (newWeight != weight)
                {
                    weight = newWeight;
                    updateText();
                    updateButtons();
                    if (valueChangeEvent != null) valueChangeEvent(this);
                }
            }));

        }

        private void minusImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            timerFired = false;
            // Each press starts a fresh repeating timer. Every 150 ms tick lowers the weight by 1
            // and sets timerFired.
            countTimer = new System.Timers.Timer();
            countTimer.Interval = 150;

            countTimer.Elapsed += countDownTimer;
            countTimer.Start();
        }

        private void minusImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(countTimer != null)
            {
                if(countTimer.Enabled) countTimer.Stop();
            }

            // A click released before the first tick gets exactly one step here. After a hold the
            // ticks have already stepped, so none is added; holding about 500 ms gives 3 ticks and
            // 3 steps.
            if (timerFired == false) countDown(1);
        }

        private void plusImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            timerFired = false;
            countTimer = new System.Timers.Timer();
            countTimer.Interval = 150;

            countTimer.Elapsed += countUpTimer;
            countTimer.Start();
        }

        private void plusImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (countTimer != null)
            {
                if (countTimer.Enabled) countTimer.Stop();
            }

            // Mirrors the minus release: one step on a quick click, none after a hold.
            if (timerFired == false) countUp(1);
        }

        /// <summary>
        /// A single timer and flag are shared by the plus and minus holds, because only one image
        /// can be pressed at a time.
        /// </summary>
        System.Timers.Timer countTimer;
        /// <summary>
        /// Set by the timer ticks and read by the release handler, both on the UI thread.
        /// </summary>
        bool timerFired;

        private void countDownTimer(object source, ElapsedEventArgs e)
        {
            // Marks that the hold has already stepped, so the release adds no extra step.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (!((System.Timers.Timer)source).Enabled) return;
                timerFired = true;
                countDown(1);
            }));
        }

        private void countUpTimer(object source, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (!((System.Timers.Timer)source).Enabled) return;
                timerFired = true;
                countUp(1);
            }));
        }

        private void plusImage_DragLeave(object sender, DragEventArgs e)
        {
            // Stops the repeat when a drag leaves the plus image.
            if (countTimer != null)
            {
                if (countTimer.Enabled) countTimer.Stop();
            }
        }

        private void minusImage_DragLeave(object sender, DragEventArgs e)
        {
            if (countTimer != null)
            {
                if (countTimer.Enabled) countTimer.Stop();
            }
        }

        private void minusImage_MouseLeave(object sender, MouseEventArgs e)
        {
            // Moving the pointer off the image while it is held stops the repeat.
            if (countTimer != null)
            {
                if (countTimer.Enabled) countTimer.Stop();
            }
        }

        private void plusImage_MouseLeave(object sender, MouseEventArgs e)
        {
            if (countTimer != null)
            {
                if (countTimer.Enabled) countTimer.Stop();
            }
        }

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // One step per wheel event, whatever the notch size. A delta of 0 counts as up.
            if (e.Delta < 0) countDown(1); else countUp(1);
        }
    }
}

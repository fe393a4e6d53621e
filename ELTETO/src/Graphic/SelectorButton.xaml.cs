/*
 * Shows one entry of a string list between left and right arrows, and lets the user step through
 * the list, skipping entries that the host marks as unavailable through enableItemEvent. State
 * lives in currentIndex, items, isPressed and buttonEnabled. update() redraws the themed images
 * and the collapsed or expanded geometry, then calls updateTitle, which calls updateArrows.
 * Clicking the centre expands the control to three rows so the neighbours show above and below,
 * and the wheel scrolls while it is expanded. Collapsing by click or by focus loss raises
 * selectionEvent with the final index, while arrow clicks raise it at once.
 */
using DaldeLor;
using DaldeLor.Help;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELTETO.Graphic
{
    /// <summary>
    /// Logica di interazione per SelectorButton.xaml
    /// </summary>
    public partial class SelectorButton : UserControl
    {
        public event SelectorButtonDidChangeIndex selectionEvent; //custom event
        public event SelectorButtonIsEnabletItemAtIndex enableItemEvent; //custom event

        /// <summary>
        /// True while expanded; it decides the images, the tripled height and whether the wheel and
        /// neighbour rows are active.
        /// </summary>
        private bool isPressed = false;
        private bool buttonEnabled = true;
        private int currentIndex = 0;
        private List<string> items = new List<string>();
        /// <summary>
        /// Captured once in Loaded; update() builds both layouts from them, so they are zero until
        /// a load with non-zero height has happened.
        /// </summary>
        private double initWidth, initHeight, initMarginLeft, initMarginTop, initMarginRight, initMarginBottom;
        private bool titleSelectable = true;

        public SelectorButton()
        {
            InitializeComponent();

            this.MouseWheel += SelectorButton_MouseWheel;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A zero-height load skips everything, including the theme subscription, so the
            // captured sizes stay zero and a later update() would set Height to 0.
            if (ActualHeight == 0)
                return;

            //save initial properties
            initWidth = ActualWidth;
            initHeight = ActualHeight;
            initMarginLeft = Margin.Left;
            initMarginTop = Margin.Top;
            initMarginRight = Margin.Right;
            initMarginBottom = Margin.Bottom;
            // Arrows take half the height and text about 38% of it, e.g. a 40px control gives 20px
            // arrows and a 40 / 2.6 ≈ 15.4 font.
            leftArrow.Width = ActualHeight / 2;
            leftArrow.Height = ActualHeight / 2;
            rightArrow.Width = ActualHeight / 2;
            rightArrow.Height = ActualHeight / 2;
            titleTextBlock.FontSize = ActualHeight / 2.6;
            prevTitleTextBlock.FontSize = ActualHeight / 2.6;
            nextTitleTextBlock.FontSize = ActualHeight / 2.6;
            update();

            // Subscribed here and removed in Unloaded, so each load and unload pair adds and
            // removes exactly one handler on the singleton.
            ThemeMonitor.GetInstance().changeEvent += SelectorButton_changeEvent;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //abbandona cambio tema
            ThemeMonitor.GetInstance().changeEvent -= SelectorButton_changeEvent;
        }

        #region public

        /// <summary>
        /// Restituisce lo stato del pulstante
        /// </summary>
        public bool IsPressed
        {
            get { return isPressed; }
            // Redraws only; selectionEvent is not raised, so hosts that set this must sync their
            // own state.
            set { isPressed = value; update(); }
        }

        /// <summary>
        /// Restituisce se il pulsante è abilitato o no
        /// </summary>
        public bool Enabled
        {
            get { return buttonEnabled; }
            set { buttonEnabled = value; updateTitle(); }
        }

        /// <summary>
        /// Stabilisce l'indice corrente
        /// </summary>
        public int SelectedIndex
        {
            get { return currentIndex; }
            set
            {
                // Rejects any value at or above the item count, so every set throws on an empty
                // list; the value is not checked against enableItemEvent.
                if (value >= items.Count)
                {
                    IndexOutOfRangeException i = new IndexOutOfRangeException();
                    throw i;
                }
                currentIndex = value;
                updateTitle();
            }
        }

        public bool TitleSelectable
        {
            get { return titleSelectable; }
            set { titleSelectable = value; }
        }


        /// <summary>
        /// Reloads the theme-suffixed images each time, so a theme change only needs another call;
        /// relative URIs resolve against the application's resources.
        /// </summary>
        public void update()
        {
            string theme = ThemeMonitor.GetInstance().stringCurrentTheme();
            leftButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/selector_button_left_not_selected" + theme + ".png", UriKind.Relative));
            rightButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/selector_button_right_not_selected" + theme + ".png", UriKind.Relative));

            if (isPressed)
            {
                buttonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/selector_button_center_selected.png", UriKind.Relative));
                backgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/back_selector_button_big.png", UriKind.Relative));
                // Triples the height and moves the top margin up by one original height, so the
                // control grows above its collapsed position as well as below it, e.g. height 40
                // and top margin 100 become 120 and 60.
                Height = 3 * initHeight;
                Margin = new Thickness(initMarginLeft, initMarginTop - initHeight, initMarginRight, initMarginBottom);
                // The parent is cast to Grid, so the control must sit directly in a Grid whenever
                // it is expanded.
                MainWindow.BringToFront((Grid)this.Parent, this);
                prevTitleTextBlock.Visibility = Visibility.Visible;
                nextTitleTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                buttonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/selector_button_center_not_selected" + theme + ".png", UriKind.Relative));
                backgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/back_selector_button.png", UriKind.Relative));
                Height = initHeight;
                Margin = new Thickness(initMarginLeft, initMarginTop, initMarginRight, initMarginBottom);
                prevTitleTextBlock.Visibility = Visibility.Collapsed;
                nextTitleTextBlock.Visibility = Visibility.Collapsed;
            }

            // Text, colours and arrows depend on isPressed too, so they are refreshed after the
            // layout switch.
            updateTitle();

        }

        /// <summary>
        /// Se bisono di implementazioni custom, attraverso queste funzioni posso
        /// decidere il contenuto della lista da mettere dentro la combo di selezione
        /// </summary>
        public void addItem(string item)
        {
            // Adding or clearing items does not redraw; call update() or set SelectedIndex
            // afterwards.
            items.Add(item);
        }

        public void clearItemsList()
        {
            items.Clear();
        }

        public List<string> getItems()
        {
            // Returns the live list, so a caller's edits change the control's items directly.
            return items;
        }
        #endregion

        #region private

        /// <summary>
        /// Aggiorno le freccette a destra e sinistra
        /// </summary>
        private void updateArrows()
        {
            // The arrow state depends on position only: an end index shows the off image at half
            // opacity, even if every item beyond the other side is disabled.
            if (buttonEnabled)
            {
                if (currentIndex == 0)
                    leftArrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/left_arrow_off.png", UriKind.Relative));
                else
                    leftArrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/left_arrow_on.png", UriKind.Relative));

                leftArrow.Opacity = currentIndex == 0 ? 0.5 : 1;

                if (currentIndex == items.Count - 1)
                    rightArrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/right_arrow_off.png", UriKind.Relative));
                else
                    rightArrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/right_arrow_on.png", UriKind.Relative));

                rightArrow.Opacity = currentIndex == items.Count - 1 ? 0.5 : 1;
            }
            else
            {
                leftArrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/left_arrow_off.png", UriKind.Relative));
                rightArrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/right_arrow_off.png", UriKind.Relative));

                leftArrow.Opacity = 0.5;
                rightArrow.Opacity = 0.5;
            }
        }

        private void updateTitle()
        {
            if (buttonEnabled)
            {
                // With a stale index on a non-empty list the method returns before updateArrows,
                // leaving the previous display in place.
                if (currentIndex >= items.Count && items.Count > 0)
                    return;
                
                if (items.Count == 0)
                {
                    titleTextBlock.Text = "";
                    prevTitleTextBlock.Text = "";
                    nextTitleTextBlock.Text = "";
                    return;
                }
                titleTextBlock.Text = items[currentIndex];
                titleTextBlock.Foreground =  isPressed ? new SolidColorBrush(Constants.kEltarenColorLightBlue) : new SolidColorBrush(Constants.kEltarenColorFontActiviItem);
                // prev and next are -1 when there is no neighbour; e.g. index 0 of 3 items gives
                // prev -1 and next 1.
                int prev = (currentIndex > 0) ? currentIndex - 1 : -1;

                if (currentIndex > 0)
                    prevTitleTextBlock.Text = items[currentIndex - 1];
                else
                    prevTitleTextBlock.Text = "";

                int next = (currentIndex < items.Count-1) ? currentIndex +1 : -1;

                if (currentIndex < items.Count-1)
                    nextTitleTextBlock.Text = items[currentIndex + 1];
                else
                    nextTitleTextBlock.Text = "";

                // Neighbour colours are set only when a delegate is attached; otherwise they keep
                // whatever foreground they already had.
                if (enableItemEvent != null && prev >= 0)
                {
                    if (enableItemEvent(this, prev))
                        prevTitleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontActiviItem);
                    else
                        prevTitleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNotActiviItem);
                }

                if (enableItemEvent != null && next >= 0)
                {
                    if (enableItemEvent(this, next))
                        nextTitleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontActiviItem);
                    else
                        nextTitleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNotActiviItem);
                }
            }
            else {
                // The disabled state replaces only the main text; the neighbour rows keep their
                // last text.
                titleTextBlock.Text = "---";
                titleTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNotActiviItem);
            }
            updateArrows();
        }

        /// <summary>
        /// Selezione dell'item precedente
        /// </summary>
        private void prevItem()
        {
            // Walks downward until the delegate accepts an index; e.g. from 4 with 3 and 2
            // rejected and 1 accepted, diff ends at 3 and the index becomes 1. If nothing down to
            // 0 is accepted, diff overshoots to currentIndex + 1 and the index stays unchanged.
            if (enableItemEvent != null)
            {
                //Get the new index 
                int diff = 1;
                bool found = ((currentIndex - diff) >= 0) ? enableItemEvent(this, currentIndex - diff) : true;
                while (!found && ((currentIndex - diff) >= 0))
                {
                    diff++;
                    if ((currentIndex - diff) >= 0)
                        found = enableItemEvent(this, currentIndex - diff);

                }
                if ((currentIndex - diff) >= 0)
                    currentIndex -= diff;

            }
            else
            {
                // Without a delegate it steps one place, clamped at 0.
                currentIndex = (currentIndex - 1 >= 0) ? currentIndex - 1 : 0;
            }
            updateTitle();
        }

        /// <summary>
        /// Selezione l'item successivo
        /// </summary>
        private void nextItem()
        {
            if (enableItemEvent != null)
            {
                //Get the new index 
                int diff = 1;
                // Mirrors prevItem upward: it stops at the first accepted index, and leaves the
                // index unchanged when none is accepted before the end.
                bool found = ((currentIndex + diff) < items.Count()) ? enableItemEvent(this, currentIndex + diff) : true;
                while (!found && ((currentIndex + diff) < items.Count()))
                {
                    diff++;
                    if ((currentIndex + diff) < items.Count())
                        found = enableItemEvent(this, currentIndex + diff);

                }
                if ((currentIndex + diff) < items.Count())
                    currentIndex += diff;
            }
            else
            {
                // Clamped to the last index; on an empty list this yields -1, which updateTitle
                // shows as blank text.
                currentIndex = ((currentIndex + 1) < items.Count()) ? currentIndex = currentIndex + 1 : items.Count() - 1;
            }
            updateTitle();
        }

        /// <summary>
        /// Invio dell'attuale valore di selezione
        /// </summary>
        private void sendNotificationEvent()
        {
            if (selectionEvent != null)
                selectionEvent(this, currentIndex);
        }

        /// <summary>
        /// Gestisco il cambio di tema
        /// </summary>
        private void SelectorButton_changeEvent()
        {
            update();
        }
        #endregion private

        #region events
        private void PreviousItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only the existence of an immediate neighbour is checked, so when all earlier items
            // are disabled prevItem keeps the index and selectionEvent still fires with the same
            // value.
            if ((currentIndex - 1 >= 0) && buttonEnabled)
            {
                prevItem();
                sendNotificationEvent();
            }
        }

        private void NextItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if ((currentIndex + 1 < items.Count()) && buttonEnabled)
            {
                nextItem();
                sendNotificationEvent();
            }
        }

        private void CenterItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!titleSelectable || !buttonEnabled) 
                return;
            
            // Collapsing commits the choice made while expanded by sending it to the host.
            // Expanding takes focus so that a later LostFocus can collapse the control.
            isPressed = !isPressed;
            update();
            if (!isPressed)
            {
                sendNotificationEvent();
            }
            else
            {
               if (!this.IsFocused)
               {
                    this.Focusable = true;
                    this.Focus();
                }
            }
        }

        private void SelectorButton_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel changes are not sent here; they reach the host when the control collapses.
            if (!isPressed)
                return;

            // A positive delta (wheel away from the user) moves to the previous item, which is
            // shown in the upper row.
            if (e.Delta > 0)
            {
                prevItem();
            }
            else
            {
                nextItem();
            }
        }
        #endregion

        #region contextmenu
        /// <summary>
        /// The neighbour rows are visible only when expanded; a click steps one enabled item in
        /// that direction, collapses and notifies.
        /// </summary>
        private void prevTitleTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!buttonEnabled)
                return;

            prevItem();
            isPressed = false;
            update();
            sendNotificationEvent();
        }

        private void nextTitleTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!buttonEnabled)
                return;

            nextItem();
            isPressed = false;
            update();
            sendNotificationEvent();
        }
        private void changeItem(object sender, RoutedEventArgs e)
        {
            // The new index is taken from the menu item's TabIndex without checking it against the
            // item count.
            MenuItem m = (MenuItem)sender;
            currentIndex = m.TabIndex;
            isPressed = false;
            update();
            sendNotificationEvent();
        }

        /// <summary>
        /// Collapses without notifying, so the index is left as it was.
        /// </summary>
        private void contextMenu_Closed(object sender, RoutedEventArgs e)
        {
            isPressed = false;
            update();
        }
        #endregion contextmenu

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focusable is turned on only while expanding, so resetting it here keeps the
            // collapsed control out of keyboard focus; losing focus while expanded counts as a
            // commit and notifies.
            this.Focusable = false;
            if (isPressed)
            {
                isPressed = false;
                update();
                sendNotificationEvent();
            }

        }
    }
}

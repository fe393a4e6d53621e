/*
 * Draws one tab as a background image with an icon on top, choosing both pictures from the tab's
 * type and whether it is selected, and reports clicks on an unselected tab through selectionEvent.
 * Setting Selected or ItemType redraws both images at once, which is how the owning bar moves the
 * highlight. Hovering starts a one-second timer. When the timer fires on a timer thread,
 * showToolTip switches to the UI thread through the Dispatcher and opens a tooltip that names the
 * page. Leaving the tab stops the timer and removes the tooltip.
 */
using System.Windows.Controls;
using System.Windows.Input;
using DaldeLor.Help;
using System.Timers;
using System.Threading;
using System.Windows.Threading;

namespace ELTETO.TabBar
{
    /// <summary>
    /// Interaction logic for TabBarItem.xaml
    /// </summary>
    public partial class TabBarItem : UserControl
    {
        public event TabBarItemSelectionEvent selectionEvent = null;

        private bool selected = false;
        private TabBarItemType itemType = TabBarItemType.TabBarItemNone;
        /// <summary>
        /// Created only by the typed constructor, so it stays null for items built with the
        /// parameterless one.
        /// </summary>
        private System.Timers.Timer toolTipTimeer;

        public TabBarItem(TabBarItemType type)
        {
            InitializeComponent();
            itemType = type;

            toolTipTimeer = new System.Timers.Timer();
            // 1000 ms, so the tooltip appears one second after the timer starts.
            toolTipTimeer.Interval = 1000;
            toolTipTimeer.Elapsed += new ElapsedEventHandler(showToolTip);

            // Draws the initial unselected images for the given type.
            updateItem();
        }

        public TabBarItem()
        {
            // Leaves the timer null and the type None, so no icon shows until ItemType or Selected
            // is set and its setter redraws.
            InitializeComponent();
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                // The owning bar sets this on every item each time the selection changes; each set
                // loads both bitmaps again, even when the value is unchanged.
                selected = value;
                updateItem();
            }
        }

        public TabBarItemType ItemType
        {
            get { return itemType; }
            set
            {
                itemType = value;
                updateItem();
            }
        }

        private void updateItem()
        {
            updateItemImage();
            updateItemBackground();
        }

        private void updateItemImage()
        {
            System.Windows.Media.Imaging.BitmapImage imageUri = null;
            // Example: Settings while selected loads tab_bar_settings_on.png; TabBarItemNone
            // matches no case, so imageUri stays null.
            switch (itemType)
            {
                case TabBarItemType.TabBarItemTuning:
                    imageUri = selected ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_tuning_on.png", System.UriKind.Relative)) :
                        new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_tuning_off.png", System.UriKind.Relative));
                    break;
                case TabBarItemType.TabBarItemInputs:
                    imageUri = selected ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_inputs_on.png", System.UriKind.Relative)) :
                        new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_inputs_off.png", System.UriKind.Relative));
                    break;
                case TabBarItemType.TabBarItemDelays:
                    imageUri = selected ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_delays_on.png", System.UriKind.Relative)) :
                        new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_delays_off.png", System.UriKind.Relative));
                    break;
                case TabBarItemType.TabBarItemOverview:
                    imageUri = selected ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_overview_on.png", System.UriKind.Relative)) :
                        new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_overview_off.png", System.UriKind.Relative));
                    break;
                case TabBarItemType.TabBarItemAmp:
                    imageUri = selected ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_amp_on.png", System.UriKind.Relative)) :
                        new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_amp_off.png", System.UriKind.Relative));
                    break;
                case TabBarItemType.TabBarItemSettings:
                    imageUri = selected ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_settings_on.png", System.UriKind.Relative)) :
                        new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_settings_off.png", System.UriKind.Relative));
                    break;
            }
            // Keeps the previous icon when the type matched no case.
            if (imageUri != null) {
                itemImage.Source = imageUri;
            }
        }

        private void updateItemBackground()
        {
            // The background depends only on selected, so it is drawn even for TabBarItemNone.
            System.Windows.Media.Imaging.BitmapImage backgroundUri = selected ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_item_background_selected.png", System.UriKind.Relative)) :
                        new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_item_background_not_selected.png", System.UriKind.Relative));
            backgroundImage.Source = backgroundUri;
        }

        private void startTimer()
        {
            // Guards against items from the parameterless constructor, which never creates the
            // timer.
            if (toolTipTimeer != null)
                toolTipTimeer.Start();
        }

        private void showToolTip(object source, System.Timers.ElapsedEventArgs e)
        {
            // The timer repeats by default, so stopping it here makes it fire only once per hover.
            if (toolTipTimeer.Enabled == true)
                toolTipTimeer.Stop();
            DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal;
            // Elapsed runs on a thread-pool thread because no SynchronizingObject is set, so the
            // ToolTip property must be touched on the control's UI thread; Invoke blocks the timer
            // thread until the lambda finishes.
            this.Dispatcher.Invoke(priority, new System.Action(() =>
            {
                // An existing tooltip is left as it is; MouseLeave sets it to null, so each new
                // hover builds a fresh one for the current type.
                if (this.ToolTip == null)
                {
                    string message = "";
                    // TabBarItemNone matches no case and gets an empty message.
                    switch (itemType)
                    {
                        case TabBarItemType.TabBarItemTuning:
                            message = LocalizerStrings.LocalizeString("Tuning page", "Tuning page");
                            break;
                        case TabBarItemType.TabBarItemInputs:
                            message = LocalizerStrings.LocalizeString("Inputs page", "Inputs page");
                            break;
                        case TabBarItemType.TabBarItemDelays:
                            message = LocalizerStrings.LocalizeString("Delays page", "Delays page");
                            break;
                        case TabBarItemType.TabBarItemOverview:
                            message = LocalizerStrings.LocalizeString("Overview page", "Overview page");
                            break;
                        case TabBarItemType.TabBarItemAmp:
                            message = LocalizerStrings.LocalizeString("Amp page", "Amp page");
                            break;
                        case TabBarItemType.TabBarItemSettings:
                            message = LocalizerStrings.LocalizeString("Settings page", "Settings page");
                            break;
                    }

                    ToolTip tt = new ToolTip { Content = message };
                    this.ToolTip = tt;
                    // Opened directly so that it shows at the moment the timer fires.
                    tt.IsOpen = true;
                }
            }));
        }


        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // Clicks on the tab that is already selected raise nothing, so the bar's handler runs
            // only when the selection actually changes.
            if (selectionEvent != null && !selected)
                selectionEvent(this);
        }

        private void tabBarItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Stopping before the new Start restarts the count, so re-entering the tab waits the
            // full second again.
            if (toolTipTimeer != null && toolTipTimeer.Enabled == true)
                toolTipTimeer.Stop();
            // The timer is started from a short-lived background thread that carries the culture
            // from DSPCultures. The thread ends as soon as Start returns, and IsBackground keeps
            // it from holding the process open.
            Thread thread = new Thread(new ThreadStart(startTimer));
            thread.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            thread.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            thread.IsBackground = true;
            thread.Name = "Thread del Timeout";
            thread.Start();
            thread.Join();
        }

        private void tabBarItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // Stops a pending timer so that no tooltip appears after the pointer has left.
            if (toolTipTimeer != null && toolTipTimeer.Enabled == true)
                toolTipTimeer.Stop();
            
            // The cast relies on ToolTip holding either null or a ToolTip object, which is all
            // showToolTip ever assigns.
            ToolTip tt = (ToolTip)this.ToolTip;
            if (tt != null) {
                tt.IsOpen = false;
                // Clearing it lets the next hover's showToolTip pass its null check and create a
                // new tooltip.
                this.ToolTip = null;
            }
        }
    }
}

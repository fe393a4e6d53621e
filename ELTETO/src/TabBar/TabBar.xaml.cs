/*
 * Lays tab items out in a row of fixed 55-pixel columns, marks at most one of them as selected,
 * and shows a power button whose images follow the connection state. Items arrive through the
 * Items setter, which hooks each item's click event and rebuilds the row. A click then flows from
 * the item to Item_selectionEvent, which moves the current index, repaints every item and raises
 * selectionEvent. currentItemIndex is the shared state: CurrentItemIndex, CurrentItem and the
 * click path all read or write it, and updateItemSelection keeps it within the list. Power clicks
 * are only passed on through powerEvent.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;
using DaldeLor.Logic.Connection;

namespace ELTETO.TabBar
{
    /// <summary>
    /// Interaction logic for TabBar.xaml
    /// </summary>
    public partial class TabBar : UserControl
    {
        public event TabBarSelectionEvent selectionEvent = null;

        public event TabBarPowerEvent powerEvent = null;

        private ArrayList itemsList = new ArrayList();
        /// <summary>
        /// -1 means no tab is chosen; while the index is negative, updateItemSelection leaves every
        /// item's Selected flag untouched.
        /// </summary>
        private int currentItemIndex = -1;

        public TabBar()
        {
            InitializeComponent();
            // Sets the power images once at creation; they change afterwards only when
            // updatePowerButton is called again.
            updatePowerButton();
        }

        public ArrayList Items
        {
            set
            {
                itemsList = value;
                for (int i = 0; i < itemsList.Count; i++)
                {
                    TabBarItem item = (TabBarItem) itemsList[i];
                    // Each item reports its clicks here; TabBarItem raises this event only while
                    // it is not selected.
                    item.selectionEvent += new TabBarItemSelectionEvent(Item_selectionEvent);
                }
                updateItems();

            }
        }

        public TabBarItem CurrentItem
        {
            get
            {
                // Returns null for -1, for an empty list, or for an index past the end.
                if (currentItemIndex >= 0 && currentItemIndex < itemsList.Count)
                    return (TabBarItem) itemsList[currentItemIndex];
                else
                    return null;
            }
        }

        public int CurrentItemIndex
        {
            get { return currentItemIndex; }
            set
            {
                // Any int is accepted here; updateItemSelection clamps values that are too large
                // and ignores negative ones.
                currentItemIndex = value;
                updateItemSelection();
            }
        }


        public void updatePowerButton()
        {
            // The result of Connector.Connected picks between the selected/on and not-selected/off
            // image pairs.
            if (Connector.Connected() == true) {
                powerImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_power_selected.png", System.UriKind.Relative));
                powerIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_power_icon_on.png", System.UriKind.Relative));
            } else {
                powerImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_power_not_selected.png", System.UriKind.Relative));
                powerIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_power_icon_off.png", System.UriKind.Relative));
            }
        }

        private void updateItems()
        {
            itemsGrid.Children.Clear();
            itemsGrid.ColumnDefinitions.Clear();

            foreach (TabBarItem item in itemsList)
            {
                // Every tab is 55 by 61 and gets its own 55-wide column, so the third item (index
                // 2) starts 110 pixels from the left.
                item.Width = 55;
                item.Height = 61;

                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new System.Windows.GridLength(55);
                itemsGrid.ColumnDefinitions.Add(columnDefinition);
                
                System.Windows.Controls.Grid.SetRow(item, 0);
                System.Windows.Controls.Grid.SetColumn(item, itemsList.IndexOf(item));

                // The same item listed twice would make the second Add throw, because a WPF
                // element can have only one parent panel.
                itemsGrid.Children.Add(item);
            }
            updateItemSelection();

        }

        private void updateItemSelection()
        {
            
            // Example: with 3 items, an index of 5 becomes 2 and the last tab is highlighted,
            // while -1 keeps the previous highlight.
            if (currentItemIndex >= itemsList.Count)
                currentItemIndex = itemsList.Count - 1;

            if (currentItemIndex >= 0)
            {
                for (int i = 0; i < itemsList.Count; i++)
                {
                    TabBarItem item = (TabBarItem) itemsList[i];
                    item.Selected = i == currentItemIndex;
                }
            }
        }

        private void Item_selectionEvent(TabBarItem sender)
        {
            // IndexOf gives -1 for an item that is not in the list; that changes no highlight but
            // still raises selectionEvent.
            currentItemIndex = itemsList.IndexOf(sender);
            updateItemSelection();
            if (selectionEvent != null)
                selectionEvent(this);
        }

        private void powerIconImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only passes the click on; the power images are not changed here.
            if (powerEvent != null)
                powerEvent();
        }
    }
}

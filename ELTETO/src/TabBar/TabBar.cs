/*
 * Defines the tab identifiers and the callbacks for selecting an item, for selection on the bar
 * and for the power action.
 */
namespace ELTETO.TabBar
{
    public enum TabBarItemType
    {
        /// <summary>
        /// Value 0 means that no tab is selected.
        /// </summary>
        TabBarItemNone = 0,
        TabBarItemTuning = 1,
        TabBarItemInputs = 2,
        TabBarItemDelays = 3,
        TabBarItemOverview = 4,
        TabBarItemAmp = 5,
        TabBarItemSettings = 6
    }

    public delegate void TabBarItemSelectionEvent(TabBarItem sender);
    public delegate void TabBarPowerEvent();
    public delegate void TabBarSelectionEvent(TabBar sender);
}

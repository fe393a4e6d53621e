/*
 * Holds the app-wide Day/Night theme in a lazily created singleton. It notifies changeEvent
 * subscribers on every assignment of CurrentTheme, even when the value does not change.
 * stringCurrentTheme maps the theme to an image-name suffix.
 */
namespace DaldeLor.Help
{
    public enum Theme
    {
        Day = 0,
        Night = 1
    }

    public delegate void ThemeDidChange();

    public class ThemeMonitor
    {
        private static ThemeMonitor instance = null;
        private Theme currentTheme = Theme.Day;

        public event ThemeDidChange changeEvent;

        public static ThemeMonitor GetInstance()
        {
            if (instance == null)
                instance = new ThemeMonitor();
            return instance;
        }

        public Theme CurrentTheme
        {
            get { return currentTheme; }
            set
            {
                // The value is stored before the event fires, so handlers read the new theme.
                currentTheme = value;
                changeEvent?.Invoke();
            }
        }

        // Suffix of the themed image names, e.g. background_day.png.
        public string stringCurrentTheme()
        {
            return currentTheme == Theme.Night ? "_night" : "_day";
        }
    }
}

/*
 * Maps an integer value between minTick and maxTick onto the top margin of a thumb image, drawn
 * over themed background, progress and cap images. Drag, wheel, arrow keys and clicks above or
 * below the thumb change currentTick. They then either place the thumb from the value
 * (updateThumbPosition) or, while dragging, derive the value from where the thumb is
 * (computeTickFromThumbCenter), and both paths end in updateProgress, which sizes the
 * bottom-anchored progress bar. Positions come from ActualHeight, so they only hold after layout,
 * which is why Loaded redraws everything. Property setters change the value silently, while user
 * input raises changedValueEvent.
 */
using DaldeLor.Help;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ELTETO.Graphic
{
    /// <summary>
    /// Interaction logic for VerticalSlider.xaml
    /// </summary>
    public partial class VerticalSlider : UserControl
    {
        #region EventHandler
        /// <summary>
        /// Raised only for changes made by drag, wheel, keys or clicks, never by the Tick,
        /// MinorTick or MajorTick setters.
        /// </summary>
        public event VerticalSliderDidChangeValue changedValueEvent;
        /// <summary>
        /// Raised when the thumb is pressed, before it takes focus and mouse capture.
        /// </summary>
        public event VerticalSliderDidChangeSelection changedSelectionEvent = null;
        /// <summary>
        /// When this has subscribers, Left and Right keys are forwarded here instead of stepping
        /// the value.
        /// </summary>
        public event VerticalSliderArrowPressed arrowPressedEvent = null;
        #endregion
        #region Attributes
        /// <summary>
        /// Mouse position from the previous drag move, used to compute the per-move vertical delta.
        /// </summary>
        private Point oldLocation;
        private bool selected = false;
        private bool isDragging = false;
        private bool enabled = true;
        private int maxTick = 10;
        private int minTick = -5;
        /// <summary>
        /// Kept within [minTick, maxTick] by every path that changes it.
        /// </summary>
        private int currentTick = 0;
        /// <summary>
        /// Span between the limits, used as the divisor when converting pixels of travel to ticks.
        /// </summary>
        private int ticks;
        #endregion
        public VerticalSlider()
        {
            InitializeComponent();
            // Starts at 15 for the default limits of -5 and 10.
            ticks = maxTick - minTick;
            // Only progress and cap images are set here; theme images and the thumb position wait
            // for Loaded, when ActualHeight is known.
            updateSliderImage();
            addEvents();
            ThemeMonitor.GetInstance().changeEvent += new ThemeDidChange(VerticalSlider_changeEvent);
            this.Unloaded += new RoutedEventHandler(Slider_Unloaded);
        }

        #region Loaded
        private void Slider_Unloaded(object sender, RoutedEventArgs e)
        {
            ThemeMonitor.GetInstance().changeEvent -= new ThemeDidChange(VerticalSlider_changeEvent);
        }
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            ThemeMonitor.GetInstance().changeEvent -= new ThemeDidChange(VerticalSlider_changeEvent);
            ThemeMonitor.GetInstance().changeEvent += new ThemeDidChange(VerticalSlider_changeEvent);
            updateTheme();
            updateSliderImage();
            updateThumbPosition();
        }
        #endregion

        #region setter/getter
        public int MinorTick
        {
            get { return minTick; }
            set {
                minTick = value;
                // Both limit setters recompute the span and pull the current value back inside the
                // new range.
                ticks = Math.Abs(maxTick - minTick);
                if (currentTick < minTick) currentTick = minTick;
                if (currentTick > maxTick) currentTick = maxTick;
                updateThumbPosition();
            }
        }
        public int MajorTick
        {
            get { return maxTick; }
            set { 
                maxTick = value;
                ticks = Math.Abs(maxTick - minTick);
                if (currentTick < minTick) currentTick = minTick;
                if (currentTick > maxTick) currentTick = maxTick;
                updateThumbPosition();
            }
        }
        public int Tick
        {
            get { return currentTick; }
            set { 
                // Out-of-range values are clamped rather than rejected, so Tick = 12 with a
                // maximum of 10 stores 10.
                if(minTick <= value && value <= maxTick) currentTick = value;
                else if(minTick > value) currentTick = minTick;
                else if(maxTick < value) currentTick = maxTick;
                updateThumbPosition();
            }
        }
        public bool IsDragging
        {
            get { return isDragging; }
            set { isDragging = value; }
        }
        public bool IsSelected
        {
            get { return selected; }
            set { 
                selected = value;
                updateSliderImage();
            }
        }
        public bool Enabled
        {
            get { return enabled; }
            set { 
                enabled = value;
                updateSliderImage();
                removeEvents();
                // Handlers are always removed first, so setting Enabled to true twice does not
                // subscribe them twice; removing with a new delegate works because delegates to
                // the same method on the same instance compare equal.
                if (enabled) addEvents();
            }
        }

        #endregion
        #region Private method
        private void addEvents()
        {
            // The thumb must be focusable to receive the keyboard focus that its
            // PreviewKeyDown/PreviewKeyUp handlers depend on.
            thumbImage.Focusable = true;
            this.MouseUp += new System.Windows.Input.MouseButtonEventHandler(ProgressSlider_MouseUp);
            thumbImage.MouseDown += new MouseButtonEventHandler(thumb_MouseLeftButtonDown);
            thumbImage.MouseUp += new MouseButtonEventHandler(thumb_MouseLeftButtonUp);
            thumbImage.MouseMove += new MouseEventHandler(thumb_MouseMove);
            this.MouseWheel += new MouseWheelEventHandler(slider_MouseWheel);
            thumbImage.PreviewKeyDown += new KeyEventHandler(slider_PreviewKeyDown);
            thumbImage.PreviewKeyUp += new KeyEventHandler(slider_PreviewKeyUp);
            thumbImage.LostFocus += new System.Windows.RoutedEventHandler(ThumbImage_LostFocus);
            thumbImage.GotFocus += new System.Windows.RoutedEventHandler(ThumbImage_GotFocus);
        }
        private void removeEvents()
        {
            thumbImage.Focusable = false;
            this.MouseUp -= new System.Windows.Input.MouseButtonEventHandler(ProgressSlider_MouseUp);
            thumbImage.MouseDown -= new MouseButtonEventHandler(thumb_MouseLeftButtonDown);
            thumbImage.MouseUp -= new MouseButtonEventHandler(thumb_MouseLeftButtonUp);
            thumbImage.MouseMove -= new MouseEventHandler(thumb_MouseMove);
            this.MouseWheel -= new MouseWheelEventHandler(slider_MouseWheel);
            thumbImage.PreviewKeyDown -= new KeyEventHandler(slider_PreviewKeyDown);
            thumbImage.PreviewKeyUp -= new KeyEventHandler(slider_PreviewKeyUp);
            thumbImage.LostFocus -= new System.Windows.RoutedEventHandler(ThumbImage_LostFocus);
            thumbImage.GotFocus -= new System.Windows.RoutedEventHandler(ThumbImage_GotFocus);
        }
        private void updateTheme()
        {
            // The returned theme string is appended to the file names, choosing one image pair per
            // theme.
            string theme = ThemeMonitor.GetInstance().stringCurrentTheme();
            backgroundImage.Source = new BitmapImage(new Uri("/Resources/back_slider_ver" + theme + ".png", UriKind.Relative));
            thumbImage.Source = new BitmapImage(new Uri("/Resources/slider_ver_thumbnail" + theme + ".png", UriKind.Relative));
        }
        private void updateSliderImage()
        {
            // A disabled slider shows the disabled images whatever the selection; otherwise
            // selection picks the highlighted pair.
            if(enabled)
            {
                progressImage.Source = selected ? new BitmapImage(new Uri("/Resources/slider_ver_progress_selected.png", UriKind.Relative)) : new BitmapImage(new Uri("/Resources/slider_ver_progress.png", UriKind.Relative));
                capImage.Source = selected ? new BitmapImage(new Uri("/Resources/slider_ver_cap_selected.png", UriKind.Relative)) : new BitmapImage(new Uri("/Resources/slider_ver_cap.png", UriKind.Relative));
            }
            else
            {
                progressImage.Source = enabled ? new BitmapImage(new Uri("/Resources/slider_ver_progress.png", UriKind.Relative)) : new BitmapImage(new Uri("/Resources/slider_ver_progress_disabled.png", UriKind.Relative));
                capImage.Source = enabled ? new BitmapImage(new Uri("/Resources/slider_ver_cap.png", UriKind.Relative)) : new BitmapImage(new Uri("/Resources/slider_ver_cap_disabled.png", UriKind.Relative));
            }
            
        }
        private void updateThumbPosition()
        {
            // Example: height 200, thumb 20, limits -5..10 gives 180 px of travel, 12 px per tick;
            // value 0 is offset 5, so top margin = 190 - 60 - 10 = 120, value -5 gives 180 (thumb
            // at the bottom) and 10 gives 0 (at the top).
            int tickOffset = currentTick - minTick;
            Double movementSpace = this.ActualHeight - thumbImage.ActualHeight;
            Double movementSpacePerTick = movementSpace / ticks;
            Double totalHeightMinusThumbOverTwo = this.ActualHeight - thumbImage.ActualHeight / 2;
            thumbImage.Margin = new Thickness(0, totalHeightMinusThumbOverTwo - tickOffset * movementSpacePerTick - thumbImage.ActualHeight/2, 0, 0);
            updateProgress();
        }
        private void updateProgress()
        {
            // The bar, anchored at the bottom, reaches to 10 px below the thumb centre; with the
            // thumb margin at 120 and thumb height 20 that is 200 - 10 - 130 = 60 px.
            Double newProgressHeight = this.ActualHeight - 10 - (thumbImage.Margin.Top + thumbImage.ActualHeight / 2);
            // At the lowest position the formula comes to 0 or less, so the height is held at
            // zero.
            if (newProgressHeight < 0) newProgressHeight = 0;
            progressImage.Height = newProgressHeight;
        }
        private int computeTickFromThumbCenter()
        {
            Double currentTickPosition = 0;
            Double movementSpace = this.ActualHeight - thumbImage.ActualHeight;
            Double movementSpacePerTick = movementSpace / ticks;
            Double totalHeightMinusThumbOverTwo = this.ActualHeight - thumbImage.ActualHeight / 2;
            while(totalHeightMinusThumbOverTwo - currentTickPosition * movementSpacePerTick > thumbImage.Margin.Top + thumbImage.ActualHeight/2)currentTickPosition += 1;
            return (int)currentTickPosition + minTick;
        }
        #endregion
        #region EventMethods
        /// <summary>
        /// Only the background and thumb images depend on the theme, so nothing else is redrawn.
        /// </summary>
        private void VerticalSlider_changeEvent()
        {
            updateTheme();
        }

        #region Focus
        private void ThumbImage_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            updateSliderImage();
        }

        private void ThumbImage_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            updateSliderImage();
        }
        private void ThumbImage_LostMouseCapture(object sender, MouseEventArgs e)
        {
            updateSliderImage();
        }
        #endregion
        #region Thumb
        private void thumb_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            if (changedSelectionEvent != null) changedSelectionEvent(this);
            // Focus is taken so the arrow-key handlers on the thumb receive input; capture keeps
            // MouseMove arriving when the pointer leaves the thumb.
            thumbImage.Focus();
            Keyboard.Focus(thumbImage);
            Mouse.Capture(thumbImage);
            updateSliderImage();
        }
        private void thumb_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            isDragging = false;
            Mouse.Capture(null);
        }
        private void thumb_MouseMove(object source, MouseEventArgs e)
        {
            // The first move after capture only arms dragging and records the start point, so the
            // thumb does not jump on press.
            if (Mouse.Captured == thumbImage)
            {
                if (isDragging)
                {
                    Point actualLocation = Mouse.GetPosition(this);
                    Double dif = actualLocation.Y - oldLocation.Y;
                    oldLocation = actualLocation;
                    // The new top margin is clamped to [0, ActualHeight - thumb height], keeping
                    // the thumb inside the control.
                    if (thumbImage.Margin.Top + dif < 0) thumbImage.Margin = new Thickness(0, 0, 0, 0);
                    else if (thumbImage.Margin.Top + thumbImage.ActualHeight + dif < this.ActualHeight) thumbImage.Margin = new Thickness(0, thumbImage.Margin.Top + dif, 0, 0);
                    else if (thumbImage.Margin.Top + thumbImage.ActualHeight + dif >= this.ActualHeight) thumbImage.Margin = new Thickness(0, this.ActualHeight - thumbImage.ActualHeight, 0, 0);
                    int newTick = computeTickFromThumbCenter();
                    // During a drag the thumb is not snapped to a tick; only the progress bar and
                    // the value follow, and the event fires only when the tick actually changes.
                    if (newTick != currentTick)
                    {
                        currentTick = newTick;
                        updateProgress();
                        if (changedValueEvent != null) changedValueEvent(this);
                    }
                }
                else
                {
                    isDragging = true;
                    oldLocation = Mouse.GetPosition(this);
                }
            }
        }
        #endregion
        private void slider_MouseWheel(object source, MouseWheelEventArgs e)
        {
            // Negative delta (wheel toward the user) steps down; any other delta, zero included,
            // steps up; at a limit nothing changes and no event fires.
            if (e.Delta < 0)
            {
                if (currentTick > minTick)
                {
                    currentTick--;
                    updateThumbPosition();
                    if (changedValueEvent != null) changedValueEvent(this);
                }
            }
            else
            {
                if (currentTick < maxTick)
                {
                    currentTick++;
                    updateThumbPosition();
                    if (changedValueEvent != null) changedValueEvent(this);
                }
            }
        }

        #region KeyPress
        private void slider_PreviewKeyUp(object source, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                // Arrow releases are marked handled, and releasing one clears the dragging flag
                // set while the key was held.
                e.Handled = true;
                isDragging = false;
            }
        }
        private void slider_PreviewKeyDown(object source, KeyEventArgs e)
        {
            // With subscribers present, Left and Right are passed on unhandled and do not move the
            // slider; Up and Down still step it.
            if (arrowPressedEvent != null && (e.Key == Key.Left || e.Key == Key.Right))
            {
                Console.WriteLine("spara event");
                arrowPressedEvent(this, e.Key);

            }
            else if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                // Holding an arrow key reports IsDragging as true until the key is released.
                e.Handled = true;
                isDragging = true;
                if (e.Key == Key.Left || e.Key == Key.Down)
                {
                    if (currentTick > minTick)
                    {
                        currentTick--;
                        updateThumbPosition();
                        if (changedValueEvent != null) changedValueEvent(this);
                    }
                }
                else
                {
                    if (currentTick < maxTick)
                    {
                        currentTick++;
                        updateThumbPosition();
                        if (changedValueEvent != null) changedValueEvent(this);
                    }
                }
            }
        }
        #endregion
        private void ProgressSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Point actualLocation = Mouse.GetPosition(this);
            // Releases on the thumb band are ignored. Since smaller Y is higher on screen, a
            // left-button release above the thumb steps up and one below steps down, one tick per
            // click; a release exactly on the thumb's top or bottom edge matches no branch.
            if (actualLocation.Y > thumbImage.Margin.Top && actualLocation.Y < thumbImage.Margin.Top + thumbImage.ActualHeight) return;
            else if (actualLocation.Y < thumbImage.Margin.Top && e.ChangedButton == MouseButton.Left)
            {
                if (currentTick < maxTick)
                {
                    currentTick++;
                    updateThumbPosition();
                    if (changedValueEvent != null) changedValueEvent(this);
                }
            }
            else if (actualLocation.Y > thumbImage.Margin.Top + thumbImage.ActualHeight && e.ChangedButton == MouseButton.Left)
            {
                if (currentTick > minTick)
                {
                    currentTick--;
                    updateThumbPosition();
                    if (changedValueEvent != null) changedValueEvent(this);
                }
            }
        }
        #endregion
    }
}

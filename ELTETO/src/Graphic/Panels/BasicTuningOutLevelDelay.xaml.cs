/*
 * Shows one channel's output level and delay, and lets the user edit them with two rotary knobs
 * and their text labels. On load it fills in the labels, theme colours and current values from the
 * device singleton, then subscribes to the device's change event; unloading removes that
 * subscription. Turning a knob sends the new value to the device, and the device's change event
 * comes back here to refresh the text, moving the knob only when the event asks for it. Each value
 * has a controller method that sets the knob and a display method that writes the text, and both
 * read the selected channel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Help;
using System.Windows.Threading;
using LiveCharts.Wpf;
using DaldeLor;
using ListBox = System.Windows.Controls.ListBox;
using System.Globalization;

namespace ELTETO.Graphic.Panels
{
    /// <summary>
    /// Logica di interazione per BasicTuningOutLevelDelay.xaml
    /// </summary>
    public partial class BasicTuningOutLevelDelay : UserControl
    {       
        /// <summary>
        /// Knob handlers are wired once here. Device events are wired in Loaded and removed in
        /// Unloaded, so a control that has left the visual tree stops receiving them.
        /// </summary>
        public BasicTuningOutLevelDelay()
        {
            InitializeComponent();

            outLevelKnob.rotationEvent +=
                new RotaryKnobDidRotate(OutLevelKnob_rotationEvent);

            delayKnob.rotationEvent +=
                new RotaryKnobDidRotate(DelayKnob_rotationEvent);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateLabels();

            updateTheme();

            updateOutLevel();
            updateDelay();

            // Subscribing after the initial fill means the first paint comes from the direct calls
            // above, not from an event.
            DSPDevice.GetInstance().changeEvent +=
                new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate still removes the handler, because delegate equality compares target
            // and method and so matches the one added in Loaded.
            DSPDevice.GetInstance().changeEvent -=
                new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

        // MARK: Controllers

        private void updateTheme()
        {
            Theme currentTheme = ThemeMonitor.GetInstance().CurrentTheme;

            // The image name takes the theme's string suffix, so each theme needs its own png
            // under /Resources.
            backgroundImage.Source = new BitmapImage(new Uri
                                ("/Resources/back_free_out_level_delay" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            switch (currentTheme)
            {
                case Theme.Day:

                    outLevelValueBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                    delayValueBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                    outLevelBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                    delayBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                    break;

                case Theme.Night:

                    outLevelValueBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                    delayValueBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                    outLevelBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                    delayBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                    break;

                // Any other theme keeps whatever foreground the text blocks already had.
                default:
                    break;
            }
        }

        private void updateLabels()
        {
            outLevelBlock.Text = LocalizerStrings.LocalizeString("Out level", "Out level");
            delayBlock.Text = LocalizerStrings.LocalizeString("Delay", "Delay");
        }

        private void updateOutLevel()
        {
            Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;

            // Both helpers below dereference the selected channel, so they are skipped when no
            // channel is selected.
            if (currentChannel == null) { return; }

            updateOutLevelController();
            updateOutLevelDisplay();
        }

        private void updateOutLevelController()
        {
            // While the user is dragging, the knob is left alone so a device update doesn't pull
            // it away from the pointer.
            if (outLevelKnob.IsDragging() == false)
            {
                Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;
                Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;

                outLevelKnob.Ticks = 60;
                // Subtracting -60 adds 60 to map the level onto knob ticks: a level of -20 becomes
                // tick 40, and OutLevelKnob_rotationEvent subtracts the 60 again.
                outLevelKnob.Tick = currentChannel.FreeOutputLevel - -60;
            }
        }

        private void updateOutLevelDisplay()
        {
            Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;

            double newLevel = 0;

            Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;

            // The stored level counts half-decibel steps, so a level of -20 shows as "-10.00db".
            newLevel = (double)currentChannel.FreeOutputLevel / 2;

            // The invariant culture keeps a dot as the decimal separator whatever the system
            // locale is.
            outLevelValueBlock.Text = newLevel.ToString("0.00", CultureInfo.InvariantCulture) + "db";
        }

        private void updateDelay()
        {
            Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;

            if (currentChannel == null) { return; }

            updateDelayController();
            updateDelayDisplay();
        }

        private void updateDelayController()
        {
            if (delayKnob.IsDragging() == false)
            {
                Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;
                Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;

                delayKnob.Ticks = Constants.kMaxFreeDelayTick;
                // The tick is the raw FreeDelay value with no offset, and DelayKnob_rotationEvent
                // sends the tick straight back unchanged.
                delayKnob.Tick = currentChannel.FreeDelay;
            }
        }

        private void updateDelayDisplay()
        {
            Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;
            double delayValue = 0;

            delayValue = DSPDevice.GetInstance().SelectedChannel.FreeDelay;

            // FreeDelay is treated as a count of 1/96000 s steps, so 96 steps give 1 ms.
            double delayMsValue = (delayValue / 96000) * 1000;

            // 34.695 cm is the distance sound covers in one millisecond, so 1 ms gives 34.695 cm
            // and then about 13.66 in.
            double delayCmValue = 34.695 * delayMsValue;

            double delayInValue = delayCmValue * 0.3937f;

            // A unit outside these three cases leaves the previous text in place.
            switch (DSPDevice.GetInstance().globalDelayUnit)
            {
                case DelayUnit.kDelayUnitMeters:

                    delayValueBlock.Text = delayCmValue.ToString("0.00", CultureInfo.InvariantCulture) + "cm";
                    break;

                case DelayUnit.kDelayUnitInches:

                    delayValueBlock.Text = delayInValue.ToString("0.00", CultureInfo.InvariantCulture) + "in";
                    break;

                case DelayUnit.kDelayUnitMilleseconds:

                    delayValueBlock.Text = delayMsValue.ToString("0.00", CultureInfo.InvariantCulture) + "ms";
                    break;
            }
        }

        private void OutLevelKnob_rotationEvent(RotaryKnob sender)
        {
            Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;
            Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;

            // This is the inverse of the mapping in updateOutLevelController: tick 40 sends a
            // level of -20.
            int outputLevel = -60 + sender.Tick;

            Dictionary<string, object> accessoryData = new Dictionary<string, object>();

            // The flag marks the change as coming from the knob. DSPDevice_changeEvent skips the
            // knob update when the flag it receives is false.
            accessoryData.Add("updateSlider", false);

            DSPDevice.GetInstance().changeChannelFreeOutputLevel(currentChannel, outputLevel, accessoryData);
        }

        private void DelayKnob_rotationEvent(RotaryKnob sender)
        {
            Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;
            Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;

            int delayFree = currentSetup.areChangesAllowed() ? sender.Tick : sender.Tick;

            Dictionary<string, object> accessoryData = new Dictionary<string, object>();

            accessoryData.Add("updateSlider", false);

            DSPDevice.GetInstance().changeChannelFreeDelay(currentChannel, delayFree, accessoryData);
        }

        // MARK: Delegates

        private void TuningOutLevelPhaseDelayPanel_changeEvent()
        {
            updateTheme();
        }

        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            // Invoke runs each update on the thread that owns this control and blocks the caller
            // until it finishes, so the event can arrive from any thread.
            DispatcherPriority highPriority = DispatcherPriority.Normal;

            switch (change)
            {
                case TypeChangeEnum.kChangeChannelFreeOutLevel:

                    this.Dispatcher.Invoke(highPriority, new Action(
                (() =>
                {
                    updateOutLevelDisplay();

                    // The cast needs every event of these kinds to carry a bool "updateSlider"
                    // entry; a missing key throws KeyNotFoundException.
                    if ((bool)accessoryData["updateSlider"]) updateOutLevelController();
                })));
                    break;

                case TypeChangeEnum.kChangeDelayFree:

                    this.Dispatcher.Invoke(highPriority, new Action(
                (() =>
                {
                    updateDelayDisplay();

                    if ((bool)accessoryData["updateSlider"]) updateDelayController();
                })));
                    break;

                // Matrix level and delay changes refresh the same display and knob as the free
                // ones.
                case TypeChangeEnum.kChangeChannelMatrixOutLevel:

                    this.Dispatcher.Invoke(highPriority, new Action(
                (() =>
                {
                    updateOutLevelDisplay();

                    if ((bool)accessoryData["updateSlider"]) updateOutLevelController();
                })));
                    break;

                case TypeChangeEnum.kChangeMatrixDelay:

                    this.Dispatcher.Invoke(highPriority, new Action(
                (() =>
                {
                    updateDelayDisplay();

                    if ((bool)accessoryData["updateSlider"]) updateDelayController();
                })));
                    break;
            }
        }
    }
}

/*
 * Keeps a crossover editor in step with the selected channel of the device singleton, in both
 * directions. On load it fills the selectors, sets labels and theme, reads the channel's current
 * filter values into the controls, and only then attaches its handlers. Slider, selector and
 * bypass actions become cut-off, slope, type or bypass requests to the device, and the device's
 * change event then runs the matching update method, which reads the channel again and sets the
 * controls. Both directions share the same index rules: cut-off index is the Filter step, slope
 * index is slope divided by six, type index is the filter tag minus one.
 */
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.xOver;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Threading;
using DaldeLor;

namespace ELTETO.Graphic.Panels
{
    /// <summary>
    /// Interaction logic for TuningxOverPanel.xaml
    /// </summary>
    public partial class TuningxOverPanel : UserControl
    {
        public TuningxOverPanel()
        {
            // Builds the controls named in the markup; the slider, selectors and bypass buttons
            // used by every method below exist only after this call.
            InitializeComponent();   
        }

        #region Events

        private bool filtersInitialized;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Tick count 120 matches the highest cut-off step added in initFilters, so a slider
            // tick and a selector index name the same frequency step.
            xOverSlider.Ticks = 120;
            // The steps run in this order: selectors are filled before updatexOver sets their
            // SelectedIndex, and all handlers are attached afterwards, so setting the starting
            // values sends no requests back to the device.
            if (!filtersInitialized) initFilters();
            updateLabels();
            updateTheme();
            updatexOver();

            if (!filtersInitialized)
            {
                filtersInitialized = true;
                xOverSlider.changedValueEvent += XOverSlider_changedValueEvent;
                lpfTypeButton.selectionEvent += LpfTypeButton_selectionEvent;
                lpfSlopeButton.selectionEvent += LpfSlopeButton_selectionEvent;
                lpfCutOffButton.selectionEvent += LpfCutOffButton_selectionEvent;
                hpfTypeButton.selectionEvent += HpfTypeButton_selectionEvent;
                hpfSlopeButton.selectionEvent += HpfSlopeButton_selectionEvent;
                hpfCutOffButton.selectionEvent += HpfCutOffButton_selectionEvent;
                lpfSlopeButton.enableItemEvent += LpfSlopeButton_enableItemEvent;
                hpfSlopeButton.enableItemEvent += HpfSlopeButton_enableItemEvent;
                lpfBypassButton.clickEvent += LpfBypassButton_clickEvent;
                hpfBypassButton.clickEvent += HpfBypassButton_clickEvent;
            }

            // These two subscriptions go to process-wide singletons and are the only ones removed
            // on unload; the control events belong to child controls that are unloaded along with
            // the panel.
            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
            DSPCultures.GetInstance().cultureChangeEvent += TuningxOverPanel_cultureChangeEvent;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here stops the device and culture singletons from keeping this panel
            // reachable and calling updates into it after it has left the visual tree.
            DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
            DSPCultures.GetInstance().cultureChangeEvent -= TuningxOverPanel_cultureChangeEvent;
        }

        #endregion

        /// <summary>
        /// Each list's item position is the index that the update methods and selection handlers
        /// convert to and from device values.
        /// </summary>
        private void initFilters()
        {
            // Inclusive bound gives 121 entries, steps 0 to 120, so every result of
            // Filter.StepForFc up to 120 is a valid SelectedIndex; step i is shown as FcForStep(i)
            // followed by " Hz".
            for (var i = 0; i <= 120; i++)
            {
                lpfCutOffButton.addItem(Filter.FcForStep(i) + " Hz");
                hpfCutOffButton.addItem(Filter.FcForStep(i) + " Hz");
            }
            // Labels read "0 dB/Oct" to "-30 dB/Oct", but the value sent for an item is the
            // positive 6 × index, so index 4 shows "-24 dB/Oct" and stands for slope 24.
            for (var i = 0; i < 6; i++)
            {
                lpfSlopeButton.addItem(i * -6 + " dB/Oct");
                hpfSlopeButton.addItem(i * -6 + " dB/Oct");
            }
            // Enum values 1 to 4 are added in numeric order, so list position i-1 holds the name
            // for enum value i; the type handlers add one to the index and updateTypeComboBox
            // subtracts one, which relies on this order.
            for (var i = 1; i < 5; i++)
            {
                switch ((FilterTypeEnum)i)
                {
                    case FilterTypeEnum.Butterworth:
                        lpfTypeButton.addItem(ButterworthType.GetInstance().FilterName);
                        hpfTypeButton.addItem(ButterworthType.GetInstance().FilterName);
                        break;
                    case FilterTypeEnum.Bessel:
                        lpfTypeButton.addItem(BesselType.GetInstance().FilterName);
                        hpfTypeButton.addItem(BesselType.GetInstance().FilterName);
                        break;
                    case FilterTypeEnum.Chebyshev:
                        lpfTypeButton.addItem(ChebyshevType.GetInstance().FilterName);
                        hpfTypeButton.addItem(ChebyshevType.GetInstance().FilterName);
                        break;
                    case FilterTypeEnum.Linkwitz:
                        lpfTypeButton.addItem(LinkwitzType.GetInstance().FilterName);
                        hpfTypeButton.addItem(LinkwitzType.GetInstance().FilterName);
                        break;
                }
            }
        }

        private void updateTheme()
        {
            // The theme suffix is part of the resource file name, so one background image is
            // needed for each theme the monitor can report.
            var cTheme = ThemeMonitor.GetInstance().CurrentTheme;
            backgroundImage.Source = new BitmapImage(new Uri("/Resources/back_xover_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            // Any theme other than Day gets the night font colour.
            if (cTheme == Theme.Day)
            {
                hpfTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                lpfTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
            }
            else
            {
                hpfTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                lpfTextBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
            }
        }

        private void updateLabels()
        {
            lpfTextBlock.Text = LocalizerStrings.LocalizeString("Low Pass Filter", "Low Pass Filter");
            hpfTextBlock.Text = LocalizerStrings.LocalizeString("High Pass Filter", "High Pass Filter");
        }

        /// <summary>
        /// Does nothing while no setup is selected. When changes are allowed it enables every
        /// control and loads all values from the channel; when they are not, it disables everything
        /// and only puts the slider at its fixed locked positions, leaving the selectors showing
        /// their last values.
        /// </summary>
        private void updatexOver()
        {
            var setup = DSPDevice.GetInstance().SelectedSetup;
            if (setup == null) return;
            if (setup.areChangesAllowed())
            {
                // Both bypass buttons go back to NotSelected first; updateBypass at the end of
                // this branch then sets each one from its filter, and returns early without
                // changing them if no channel is selected.
                hpfBypassButton.State = ButtonState.NotSelected;
                lpfBypassButton.State = ButtonState.NotSelected;
                lpfCutOffButton.Enabled = true;
                lpfSlopeButton.Enabled = true;
                lpfTypeButton.Enabled = true;
                hpfCutOffButton.Enabled = true;
                hpfSlopeButton.Enabled = true;
                hpfTypeButton.Enabled = true;
                xOverSlider.Enabled = true;
                updateCutOffSlider();
                updateCutOffComboBox();
                updateSlopeComboBox();
                updateTypeComboBox();
                updateBypass();
            }
            else
            {
                hpfBypassButton.State = ButtonState.Disabled;
                lpfBypassButton.State = ButtonState.Disabled;
                lpfCutOffButton.Enabled = false;
                lpfSlopeButton.Enabled = false;
                lpfTypeButton.Enabled = false;
                hpfCutOffButton.Enabled = false;
                hpfSlopeButton.Enabled = false;
                hpfTypeButton.Enabled = false;
                xOverSlider.Enabled = false;
                updateCutOffSlider();
            }
        }

        /// <summary>
        /// A slider that is being dragged is left alone, so a device echo of an earlier value
        /// cannot move the thumb out from under the pointer.
        /// </summary>
        private void updateCutOffSlider()
        {
            if (!xOverSlider.IsDragging)
            {
                var channel = DSPDevice.GetInstance().SelectedChannel;
                if (channel == null) return;
                var setup = DSPDevice.GetInstance().SelectedSetup;
                if (setup == null) return;
                // The same lock test as updatexOver is repeated here because the FilterCutt event
                // can call this method directly.
                if (setup.areChangesAllowed())
                {
                    var lpffilter = channel.LowPassFilter;
                    var hpffilter = channel.HighPassFilter;
                    var lpftick = Filter.StepForFc(lpffilter.Fc);
                    var hpftick = Filter.StepForFc(hpffilter.Fc);
                    xOverSlider.LPFTick = lpftick;
                    xOverSlider.HPFTick = hpftick;
                }
                else
                {
                    // While the setup is locked the slider shows fixed positions, LPF step 100 and
                    // HPF step 20, not the channel's real cut-offs.
                    xOverSlider.LPFTick = 100;
                    xOverSlider.HPFTick = 20;
                }
            }
        }

        /// <summary>
        /// Converts each filter's frequency back to a step with Filter.StepForFc and selects that
        /// entry, the reverse of the FcForStep labels added in initFilters.
        /// </summary>
        private void updateCutOffComboBox()
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            if (channel == null) return;
            var lpffilter = channel.LowPassFilter;
            var hpffilter = channel.HighPassFilter;
            var lpftick = Filter.StepForFc(lpffilter.Fc);
            var hpftick = Filter.StepForFc(hpffilter.Fc);
            lpfCutOffButton.SelectedIndex = lpftick;
            hpfCutOffButton.SelectedIndex = hpftick;
        }

        private void updateSlopeComboBox()
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            if (channel == null) return;
            var lpffilter = channel.LowPassFilter;
            var hpffilter = channel.HighPassFilter;
            // Integer division turns a slope into its list position: slope 24 gives index 4, the
            // "-24 dB/Oct" item.
            var lpfslope = lpffilter.Slope / 6;
            var hpfslope = hpffilter.Slope / 6;
            lpfSlopeButton.SelectedIndex = lpfslope;
            hpfSlopeButton.SelectedIndex = hpfslope;
        }

        private void updateTypeComboBox()
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            if (channel == null) return;
            var lpffilter = channel.LowPassFilter;
            var hpffilter = channel.HighPassFilter;
            // Filter tags start at 1 and list positions at 0, so tag 3 selects the third item
            // added in initFilters.
            var lpftype = (int)lpffilter.CurrentType.FilterTag-1;
            var hpftype = (int)hpffilter.CurrentType.FilterTag-1;
            lpfTypeButton.SelectedIndex = lpftype;
            hpfTypeButton.SelectedIndex = hpftype;
        }

        private void updateBypass()
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            if (channel == null) return;
            var lpffilter = channel.LowPassFilter;
            var hpffilter = channel.HighPassFilter;
            // The button is shown Selected when the filter is active: Bypass false gives Selected,
            // Bypass true gives NotSelected.
            lpfBypassButton.State = lpffilter.Bypass ? ButtonState.NotSelected : ButtonState.Selected;
            hpfBypassButton.State = hpffilter.Bypass ? ButtonState.NotSelected : ButtonState.Selected;
        }

        #region Buttons Events

        // ------------------------------------------------------------------------------------------
        //  Slider Cut Off
        // ------------------------------------------------------------------------------------------        

        private void XOverSlider_changedValueEvent(object sender, xOverEnum type)
        {
            // Slider events come with the handle that moved; the tick is turned into a frequency
            // and sent only if it differs from the filter's current Fc, so repeated events for the
            // same step send nothing.
            switch ( type)
            {
                case xOverEnum.LPF:
                    var lpftick = Filter.FcForStep(xOverSlider.LPFTick);
                    var channel1 = DSPDevice.GetInstance().SelectedChannel;
                    var lpffilter = channel1.LowPassFilter;
                    var fc = lpffilter.Fc;
                    if (fc != lpftick)
                    {
                        var details = new Dictionary<string, object>();
                        // False tells the FilterCutt handler to update only the selector, because
                        // the slider already shows this value and may still be dragged.
                        details.Add("updateSlider", false);
                        DSPDevice.GetInstance().changeFilterCutOff(lpftick, type, details);
                    }
                    break;

                case xOverEnum.HPF:
                    var hpftick = Filter.FcForStep(xOverSlider.HPFTick);
                    var channel2 = DSPDevice.GetInstance().SelectedChannel;
                    var hpffilter = channel2.HighPassFilter;
                    var fc2 = hpffilter.Fc;
                    if (fc2 != hpftick)
                    {
                        var details = new Dictionary<string, object>();
                        details.Add("updateSlider", false);
                        DSPDevice.GetInstance().changeFilterCutOff(hpftick, type, details);
                    }
                    break;
            }
        }

        // ------------------------------------------------------------------------------------------
        //  HPF Selector Button
        // ------------------------------------------------------------------------------------------    
        // CUT OFF

        private void HpfCutOffButton_selectionEvent(SelectorButton source, int index)
        {
            // The selector index is a step, so it goes through FcForStep to get the frequency
            // compared with the filters' Fc values.
            var newfc = Filter.FcForStep(source.SelectedIndex);
            var channel = DSPDevice.GetInstance().SelectedChannel;
            var hpffilter = channel.HighPassFilter;
            var lpffilter = channel.LowPassFilter;
            var oldfc = hpffilter.Fc;
            // The high-pass cut-off may equal but not exceed the low-pass cut-off: with the LPF at
            // 80 Hz, a pick of 100 Hz puts the selector back on the old step and nothing is sent.
            // If that reset raises the selection event again, the repeat finds the old and new
            // value equal and also sends nothing.
            if (newfc > lpffilter.Fc)
            {
                source.SelectedIndex = Filter.StepForFc(oldfc);
                return;
            }
            else if (oldfc != newfc)
            {
                var details = new Dictionary<string, object>();
                // True because the change came from a selector, so the FilterCutt echo must also
                // move the slider handle.
                details.Add("updateSlider", true);
                DSPDevice.GetInstance().changeFilterCutOff(newfc, hpffilter.xOverType, details);
            }
        }

        // SLOPE
        private void HpfSlopeButton_selectionEvent(SelectorButton source, int index)
        {
            // Index to slope value: index 3 gives 18, matching the "-18 dB/Oct" label.
            var newval = 6 * source.SelectedIndex;
            var channel = DSPDevice.GetInstance().SelectedChannel;
            var hpffilter = channel.HighPassFilter;
            var oldval = hpffilter.Slope;
            if (newval != oldval)
                DSPDevice.GetInstance().changeFilterSlope(newval, xOverEnum.HPF, new Dictionary<string, object>());
        }

        // FILTER TYPE
        private void HpfTypeButton_selectionEvent(SelectorButton source, int index)
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            var hpffilter = channel.HighPassFilter;

            // Create the filter type and verify if the current slope is allowed
            var filtertype =(FilterTypeEnum)(source.SelectedIndex+1);
            FilterType filt = null;
            switch ( filtertype)
            {
                case FilterTypeEnum.Butterworth:
                    filt = ButterworthType.GetInstance();
                    break;
                case FilterTypeEnum.Bessel:
                    filt = BesselType.GetInstance();
                    break;
                case FilterTypeEnum.Chebyshev:
                    filt = ChebyshevType.GetInstance();
                    // For Chebyshev and Linkwitz, a slope the new type does not allow is replaced
                    // by 12 directly on the filter object, before the type change is sent; the
                    // FilterType event later refreshes the slope selector, so the list then shows
                    // the new slope.
                    if (!filt.allowSlope(hpffilter.Slope)) hpffilter.Slope = 12;    
                    break;
                case FilterTypeEnum.Linkwitz:
                    filt = LinkwitzType.GetInstance();
                    if (!filt.allowSlope(hpffilter.Slope)) hpffilter.Slope = 12;    
                    break;
            }
            if (filt!=null)
            {
                DSPDevice.GetInstance().changeFilterType(hpffilter, filt);
            }
        }

        /// <summary>
        /// Asked once for each slope item; index maps to slope 6 × index, and the item is enabled
        /// only if the channel's current filter type allows that slope. With no channel selected
        /// every item is disabled.
        /// </summary>
        private bool HpfSlopeButton_enableItemEvent(SelectorButton source, int index)
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            if ( channel == null) return false;
            return channel.HighPassFilter.CurrentType.allowSlope(6*index);
        }

        // ------------------------------------------------------------------------------------------
        //  Bypass button
        // ------------------------------------------------------------------------------------------    

        private void LpfBypassButton_clickEvent(RoundedButton sender)
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            var lpffilter = channel.LowPassFilter;
            // The value sent is simply whether the button reads Selected at the time of the click;
            // the button's displayed state is then set from the filter's Bypass flag by
            // updateBypass when the FilterBypass event arrives.
            var status = sender.State == ButtonState.Selected ? false : true;
            DSPDevice.GetInstance().changeBypassFilter(lpffilter, !status);
        }

        private void HpfBypassButton_clickEvent(RoundedButton sender)
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            var hpffilter = channel.HighPassFilter;
            var status = sender.State == ButtonState.Selected ? false : true;
            DSPDevice.GetInstance().changeBypassFilter(hpffilter, !status);
        }

        // ------------------------------------------------------------------------------------------
        //  LPF Selector Button
        // ------------------------------------------------------------------------------------------        

        // CUT OFF

        private void LpfCutOffButton_selectionEvent(SelectorButton source, int index)
        {
            var newfc = Filter.FcForStep(source.SelectedIndex);
            var channel = DSPDevice.GetInstance().SelectedChannel;
            var lpffilter = channel.LowPassFilter;
            var hpffilter = channel.HighPassFilter;
            var oldfc = lpffilter.Fc;
            // Mirror of the high-pass rule: the low-pass cut-off may equal but not go below the
            // high-pass cut-off, otherwise the selector returns to the old step and nothing is
            // sent.
            if (newfc < hpffilter.Fc)
            {
                source.SelectedIndex = Filter.StepForFc(oldfc);
                return;
            }
            else if (oldfc != newfc)
            {
                var details = new Dictionary<string, object>();
                details.Add("updateSlider", true);
                DSPDevice.GetInstance().changeFilterCutOff(newfc,lpffilter.xOverType ,details);            
            }
        }

        // SLOPE

        private void LpfSlopeButton_selectionEvent(SelectorButton source, int index)
        {
            // Same index to slope conversion as the high-pass handler, 6 × index.
            var newval = 6 * source.SelectedIndex;
            var channel = DSPDevice.GetInstance().SelectedChannel;
            var lpffilter = channel.LowPassFilter;
            var oldval = lpffilter.Slope;
            if (newval != oldval)
                DSPDevice.GetInstance().changeFilterSlope(newval, xOverEnum.LPF, new Dictionary<string, object>());

        }

        // FILTER TYPE

        private void LpfTypeButton_selectionEvent(SelectorButton source, int index)
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            var lpffilter = channel.LowPassFilter;
            var filtertype =(FilterTypeEnum)(source.SelectedIndex+1);
            FilterType filt = null;
            switch ( filtertype)
            {
                case FilterTypeEnum.Butterworth:
                    filt = ButterworthType.GetInstance();
                    break;
                case FilterTypeEnum.Bessel:
                    filt = BesselType.GetInstance();
                    break;
                case FilterTypeEnum.Chebyshev:
                    filt = ChebyshevType.GetInstance();
                    // Same slope substitution as the high-pass handler: for Chebyshev and
                    // Linkwitz, a slope the type does not allow is replaced by 12 on the filter
                    // before the type change is sent.
                    if (!filt.allowSlope(lpffilter.Slope)) lpffilter.Slope = 12;    
                    break;
                case FilterTypeEnum.Linkwitz:
                    filt = LinkwitzType.GetInstance();
                    if (!filt.allowSlope(lpffilter.Slope)) lpffilter.Slope = 12;    
                    break;
            }
            if ( filt != null)
            {
                DSPDevice.GetInstance().changeFilterType(lpffilter, filt);
            }
        }

        /// <summary>
        /// Same rule as the high-pass version, tested against the low-pass filter's current type.
        /// </summary>
        private bool LpfSlopeButton_enableItemEvent(SelectorButton source, int index)
        {
            var channel = DSPDevice.GetInstance().SelectedChannel;
            if ( channel == null) return false;
            return channel.LowPassFilter.CurrentType.allowSlope(6*index);
        }

        #endregion


        /// <summary>
        /// Only the two heading texts are localized; selector items keep the text they were given
        /// in initFilters.
        /// </summary>
        private void TuningxOverPanel_cultureChangeEvent()
        {
            updateLabels();
        }

        #region DSP Events

        /// <summary>
        /// Each update runs through Dispatcher.Invoke, which runs it on the panel's UI thread and
        /// blocks the raiser until it is done, so the controls are only changed from the thread
        /// that owns them.
        /// </summary>
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            var priority = DispatcherPriority.Normal;
            switch (change)
            {
                // Changes to the channel or setup as a whole reload every control, because any of
                // them can change which filter values are shown or whether editing is allowed.
                case TypeChangeEnum.ChannelAdded:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updatexOver(); }));
                    break;
                case TypeChangeEnum.ChannelControlsChanged:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updatexOver(); }));
                    break;
                
                case TypeChangeEnum.ChannelNameChanged:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updatexOver(); }));
                    break;
                case TypeChangeEnum.ChannelOfflineModeChanged:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updatexOver(); }));
                    break;
                case TypeChangeEnum.ChannelReferenceSystemChanged:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updatexOver(); }));
                    break;
                case TypeChangeEnum.ChannelRemoved:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updatexOver(); }));
                    break;
                case TypeChangeEnum.ChannelSelected:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updatexOver(); }));
                    break;
                // -------------------------------------
                //  Filters
                // -------------------------------------
                case TypeChangeEnum.FilterCutt:
                    // The cast assumes every raiser of FilterCutt supplies a bool under
                    // "updateSlider"; a missing key or null value throws inside the invoked
                    // action. The panel's own requests send false from the slider and true from
                    // the selectors.
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updateCutOffComboBox(); if ((bool)accessoryData["updateSlider"]) updateCutOffSlider(); }));
                    break;

                case TypeChangeEnum.FilterSlope:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updateSlopeComboBox(); }));
                    break;

                case TypeChangeEnum.FilterType:
                    // Slope is refreshed together with type because the type handlers may have
                    // replaced the slope with 12 before the change was sent.
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updateTypeComboBox(); updateSlopeComboBox(); }));
                    break;

                case TypeChangeEnum.FilterBypass:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updateBypass(); }));
                    break; 

                case TypeChangeEnum.SetupModeChanged:
                case TypeChangeEnum.PresetConfigurationSend:
                    Dispatcher.Invoke(priority, new Action(() =>
                    { updatexOver(); }));
                    break;
                // All other change kinds leave the crossover controls unchanged.
                default:
                    break;
            }
        }

        #endregion

    }
}

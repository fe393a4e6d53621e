/*
 * Binds the seven free equalizer bands of the device's selected channel to seven vertical sliders,
 * their gain and frequency labels, and three knobs that fine-tune one selected band. The selected
 * band index is stored in DSPGeneralSettings under "selectedBasicEqBand". Every knob handler and
 * fine-tuning refresh reads that index, so selection changes write it before calling
 * updateFineTuning. User input goes out through DSPDevice calls, and the controls are refreshed
 * from the device when it raises a change event, not by the input handlers themselves. initSliders
 * must run before any update, because the updates index the slider and label lists by band number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DaldeLor.Logic;
using DaldeLor.Help;
using System.Globalization;
using System.Windows.Threading;
using DaldeLor;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Channels;

namespace ELTETO.Graphic.Panels
{
    /// <summary>
    /// Lógica de interacción para BasicTuningEQPanel.xaml
    /// </summary>
    public partial class BasicTuningEQPanel : UserControl
    {
        /// <summary>
        /// Slider i, gain label i and frequency label i all refer to FreeBands[i], so the three
        /// lists must be filled in the same band order. That is the order initSliders uses.
        /// </summary>
        private ArrayList eqSliders = new ArrayList();
        private ArrayList eqGainTextBlocks = new ArrayList();
        private ArrayList eqFreqTextBlocks = new ArrayList();
        public BasicTuningEQPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Knob handlers are attached first, then the lists are filled, then every control is drawn
        /// from the current device state. The device change listener is attached last, so a change
        /// event cannot reach the panel before its lists exist.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (eqSliders.Count == 0)
            {
                gainKnob.rotationEvent += new RotaryKnobDidRotate(GainKnob_rotationEvent);
                foKnob.rotationEvent += new RotaryKnobDidRotate(FoKnob_rotationEvent);
                qKnob.rotationEvent += new RotaryKnobDidRotate(QKnob_rotationEvent);

                initSliders();
            }
            updateEQs();
            updateFineTuning();
            updateTheme();
            DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

        /// <summary>
        /// Removing a new delegate instance works because delegates built from the same target and
        /// method compare equal. This detaches the handler attached in Loaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent -= new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

        /// <summary>
        /// Each slider gets value, selection and right-click handlers. Handlers find the band by
        /// the slider's position in eqSliders, so IndexOf on the sender is the band index.
        /// </summary>
        private void initSliders()
        {
            eqSliders.Add(eqSlider0);
            eqSliders.Add(eqSlider1);
            eqSliders.Add(eqSlider2);
            eqSliders.Add(eqSlider3);
            eqSliders.Add(eqSlider4);
            eqSliders.Add(eqSlider5);
            eqSliders.Add(eqSlider6);

            eqGainTextBlocks.Add(eqValue0);
            eqGainTextBlocks.Add(eqValue1);
            eqGainTextBlocks.Add(eqValue2);
            eqGainTextBlocks.Add(eqValue3);
            eqGainTextBlocks.Add(eqValue4);
            eqGainTextBlocks.Add(eqValue5);
            eqGainTextBlocks.Add(eqValue6);

            eqFreqTextBlocks.Add(eqFo0);
            eqFreqTextBlocks.Add(eqFo1);
            eqFreqTextBlocks.Add(eqFo2);
            eqFreqTextBlocks.Add(eqFo3);
            eqFreqTextBlocks.Add(eqFo4);
            eqFreqTextBlocks.Add(eqFo5);
            eqFreqTextBlocks.Add(eqFo6);

            foreach(VerticalSlider slider in eqSliders)
            {
                slider.MinorTick = -60;
                slider.MajorTick = 20;
                slider.changedValueEvent += new VerticalSliderDidChangeValue(Slider_changedValueEvent);
                slider.changedSelectionEvent += new VerticalSliderDidChangeSelection(Slider_changedSelectionEvent);
                slider.MouseRightButtonUp += Slider_MouseRightButtonUp;
            }
        }

        private void updateTheme()
        {
            Theme theme = ThemeMonitor.GetInstance().CurrentTheme;
            // The background image path is built from a fixed prefix plus the current theme's
            // suffix from ThemeMonitor.
            backgroundImage.Source = new BitmapImage(new Uri(@"/Resources/back_free_eqs_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
        }

        /// <summary>
        /// Refreshes the gain, Fo and Q knobs, their value texts and their localized captions for
        /// the band stored under "selectedBasicEqBand".
        /// </summary>
        private void updateFineTuning()
        {
            updateGainFineTuning();
            updateFoFineTuning();
            updateQFineTuning();
        }

        private void updateGainFineTuning()
        {
            updateGainFineTuningController();
            updateGainFineTuningDisplay();
            updateGainFineTextBlock();
        }

        /// <summary>
        /// The knob is left alone while the user drags it, so a device echo of the value being
        /// dragged does not move the knob under the mouse.
        /// </summary>
        private void updateGainFineTuningController()
        {
            if (!gainKnob.IsDragging())
            {
                Setup stp = DSPDevice.GetInstance().SelectedSetup;
                if (stp == null) return;
                int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
                ParametricEq segment = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

                // Tick = BandGain + 60 is undone by GainKnob_rotationEvent, which sends Tick - 60.
                // For example, BandGain -10 sets tick 50, and tick 50 sends -10 back.
                gainKnob.Ticks = 80;
                gainKnob.Tick = segment.BandGain + 60;
            }
        }

        private void updateGainFineTuningDisplay()
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            if (stp == null) return;
            ParametricEq band = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];
        
            // BandGain is held in half-dB steps, so the text is half the raw value. For example,
            // -7 shows as "-3.50db".
            gainValueBlock.Text = (band.BandGain / 2f).ToString("0.00", CultureInfo.InvariantCulture) + "db";
        }

        private void updateGainFineTextBlock()
        {
            gainBlock.Text = LocalizerStrings.LocalizeString("Gain", "Gain");
        }

        private void updateFoFineTuning()
        {
            updateFoFineTuningController();
            updateFoFineTuningDisplay();
            updateFoFineTextBlock();
        }

        /// <summary>
        /// Same drag guard as the gain knob. Tick = Delta + 6 is undone by FoKnob_rotationEvent's
        /// -6 + Tick, so Delta -6 sits at tick 0.
        /// </summary>
        private void updateFoFineTuningController()
        {
            if (!foKnob.IsDragging())
            {
                Setup stp = DSPDevice.GetInstance().SelectedSetup;
                if (stp == null) return;
                int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
                ParametricEq segment = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

                foKnob.Ticks = 21;
                foKnob.Tick = segment.Delta + 6;
            }
        }

        /// <summary>
        /// Formats the band's centre frequency. Values under 1000 print as plain digits. From 1000
        /// up, the thousands become "Nk" and the remaining three digits follow with trailing zeros
        /// dropped.
        /// </summary>
        private void updateFoFineTuningDisplay()
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
            if (DSPDevice.GetInstance().SelectedChannel == null) return;

            ParametricEq band = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            if (stp == null) return;
        
            string fo = "";

            int bandFrecDelta = band.getCentralFreq();

            fo = bandFrecDelta.ToString();

            // Trace for 1250: miles 1, remainder 250, centenas 2, decenas 5, unidades 0. The
            // decenas branch appends "25", giving "1k25Hz". For 2000 all three digits are 0, so
            // nothing is appended and the text is "2kHz". For 1005 the unidades branch keeps the
            // zeros, giving "1k005Hz".
            if (bandFrecDelta >= 1000)
            {
                int miles = bandFrecDelta/1000;
                int pasos1 = bandFrecDelta%1000; //queda #XX

                fo = String.Format("{0}k", miles);

                int centenas = pasos1/100;
                pasos1 %= 100; //queda X#

                int decenas = pasos1/10;
                int unidades = pasos1 % 10;

                if(unidades > 0)
                {
                    fo += String.Format("{0}{1}{2}", centenas, decenas, unidades);
                }
                else if(decenas > 0)
                {
                    fo += String.Format("{0}{1}", centenas, decenas);
                }
                else if(centenas > 0)
                {
                    fo += String.Format("{0}", centenas);
                }
            }

            foValueBlock.Text = fo + "Hz";
        }

        private void updateFoFineTextBlock()
        {
            foBlock.Text = LocalizerStrings.LocalizeString("Fo", "Fo");
        }

        private void updateQFineTuning()
        {
            updateQFineTuningController();
            updateQFineTuningDisplay();
            updateQFineTextBlock();
        }

        /// <summary>
        /// Tick = 10 * (Q - 1), cast to int, so the knob moves in steps of 0.1. QKnob_rotationEvent
        /// reads back Q = 1 + Tick / 10. For example, Q 4.5 sets tick 35. The cast truncates, so Q
        /// 1.55 becomes tick 5, which reads back as 1.5.
        /// </summary>
        private void updateQFineTuningController()
        {
            if (!qKnob.IsDragging())
            {
                int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
                Setup stp = DSPDevice.GetInstance().SelectedSetup;
                if (stp == null) return;
                ParametricEq band = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

                qKnob.Ticks = 140;
                qKnob.Tick = (int)(10*(band.QFactor - 1.0));
            }
        }

        private void updateQFineTuningDisplay()
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            if (stp == null) return;
            ParametricEq band = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

            qValueBlock.Text = band.QFactor.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private void updateQFineTextBlock()
        {
            qBlock.Text = LocalizerStrings.LocalizeString("Q", "Q");
        }

        //se llama en initialize
        private void updateEQs()
        {
            updateEQsSlider();
            updateEQsDisplay();
            updateEQsTextBlocks();
        }

        /// <summary>
        /// With a setup that allows changes, the stored band is always selected. Otherwise, if the
        /// stored band's slider is disabled, the first enabled slider is selected and its index
        /// becomes the new stored selection. If no slider is enabled, nothing is selected. stp is
        /// not null-checked here because the only caller, updateEQsSlider, returns earlier when it
        /// is null.
        /// </summary>
        private void updateEQsSelection()
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
            VerticalSlider selectSlider = (VerticalSlider)eqSliders[index];

            Setup stp = DSPDevice.GetInstance().SelectedSetup;

            if (stp.areChangesAllowed())
            {
                selectSlider.IsSelected = true;
            }
            else
            {
                if (selectSlider.Enabled)
                {
                    selectSlider.IsSelected = true;
                }
                else
                {
                    foreach(VerticalSlider slider in eqSliders)
                    {
                        if (slider.Enabled)
                        {
                            slider.IsSelected = true;
                            DSPGeneralSettings.GetInstance().setIntForKey("selectedBasicEqBand", eqSliders.IndexOf(slider));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null band disables its slider, and a non-null band enables it and copies its raw
        /// BandGain into the slider tick. The slider's own tick is skipped while it is being
        /// dragged. Enabled is only written when it changes. Selection is settled last, because it
        /// depends on which sliders are enabled.
        /// </summary>
        private void updateEQsSlider()
        {
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            if (channel == null || stp == null) return;

            for (int i = 0; i < eqSliders.Count; i++)
            {
                VerticalSlider verticSlider = (VerticalSlider)eqSliders[i];

                ParametricEq segment = DSPDevice.GetInstance().SelectedChannel.FreeBands[i];
                if (segment != null)
                {
                    if (!verticSlider.Enabled) verticSlider.Enabled = true;
                    if (!verticSlider.IsDragging) verticSlider.Tick = segment.BandGain;
                }
                else
                {
                    if (verticSlider.Enabled) verticSlider.Enabled = false;
                }
            }

            updateEQsSelection();
        }

        //utilizado en el evento de changedListener
        private void updateEQsDisplay()
        {
            // Writes each band's gain in dB with one decimal, or "---" for a null band. The colour
            // is re-picked from the theme on every refresh, so a theme change shows up on the next
            // device event.
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            if (channel == null || stp == null) return;

            for (int i = 0; i < eqGainTextBlocks.Count; i++)
            {
                TextBlock verticText = (TextBlock)eqGainTextBlocks[i];

                ParametricEq segment = DSPDevice.GetInstance().SelectedChannel.FreeBands[i];
                if (segment != null)
                {
                    // Raw gain is in half-dB steps. For example, 5 shows as "2.5".
                    float db = segment.BandGain / 2f;
                    verticText.Text = db.ToString("0.0", CultureInfo.InvariantCulture);
                }
                else
                {
                    verticText.Text = "---";
                }

                verticText.Foreground = (ThemeMonitor.GetInstance().CurrentTheme == Theme.Day) ? new SolidColorBrush(Constants.kEltarenColorFontDay) : new SolidColorBrush(Constants.kEltarenColorFontNight);
            }
        }

        /// <summary>
        /// Shows each band's centre frequency through ParametricEq.StringCentralFrequency. A band
        /// is treated as untouched when gain 0, delta 0 and Q 4.5 all match, and it then keeps the
        /// theme colour. Any other combination is drawn in kSelectedGradientColor.
        /// </summary>
        private void updateEQsTextBlocks()
        {
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            if (channel == null || stp == null) return;


            for (int i = 0; i < eqFreqTextBlocks.Count; i++)
            {
                TextBlock verticText = (TextBlock)eqFreqTextBlocks[i];

                ParametricEq segment = DSPDevice.GetInstance().SelectedChannel.FreeBands[i];
                int freq = segment.getCentralFreq();
                verticText.Text = ParametricEq.StringCentralFrequency(freq);

                //If is not used, the text is dark
                if (segment.BandGain == 0 && segment.Delta == 0 && segment.QFactor == 4.5)
                    verticText.Foreground = (ThemeMonitor.GetInstance().CurrentTheme == Theme.Day) ? new SolidColorBrush(Constants.kEltarenColorFontDay) : new SolidColorBrush(Constants.kEltarenColorFontNight);
                else
                    verticText.Foreground = new SolidColorBrush(Constants.kSelectedGradientColor);
            }
        }

        /// <summary>
        /// Converts the knob tick back to Q and sends it only when it differs from the stored
        /// value, so a redraw that sets the same tick sends nothing to the device. For example,
        /// tick 35 gives Q 4.5.
        /// </summary>
        private void QKnob_rotationEvent(RotaryKnob sender)
        {
            double ticks = sender.Tick;
            double Q = 1.0 + ticks / 10.0;

            int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            ParametricEq band = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

            if (Q != band.QFactor)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("updateSlider", false);
                DaldeLor.Logic.DSPDevice.GetInstance().changeParametricFreeEqParameter(band, channel, Q, EqParameter.OperationalQ, dic);
            }
        }

        /// <summary>
        /// Tick 0 maps to Delta -6, matching the +6 used when the knob is drawn. The update is sent
        /// only when the delta actually changes.
        /// </summary>
        private void FoKnob_rotationEvent(RotaryKnob sender)
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            ParametricEq band = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

            int Fo_delta = -6 + sender.Tick;

            if (Fo_delta != band.Delta)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("updateSlider", false);
                DaldeLor.Logic.DSPDevice.GetInstance().changeParametricFreeEqParameter(band, channel, Fo_delta, EqParameter.Delta, dic);
            }
        }

        /// <summary>
        /// Tick 0 maps to raw gain -60, matching the +60 used when the knob is drawn. For example,
        /// tick 66 sends 6, which is 3 dB.
        /// </summary>
        private void GainKnob_rotationEvent(RotaryKnob sender)
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
            Setup stp = DSPDevice.GetInstance().SelectedSetup;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            ParametricEq band = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

            int gain = -60 + sender.Tick;
            System.Console.WriteLine("GainKnob " + gain);

            if (gain != band.BandGain)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("updateSlider", false);
                DaldeLor.Logic.DSPDevice.GetInstance().changeParametricFreeEqParameter(band, channel, gain, EqParameter.BandGain, dic);
            }
        }

        /// <summary>
        /// Rebuilds the slider's context menu on every right click. The "this eq" item carries the
        /// slider's band index in Tag for resetThisEq, while the "all eqs" item needs no index.
        /// </summary>
        private void Slider_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            VerticalSlider thisSlider = (VerticalSlider)sender;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;

            int index = eqSliders.IndexOf(thisSlider);

            ContextMenu contextMenu = new ContextMenu();

            MenuItem eqAllOff = new MenuItem();
            eqAllOff.Header = LocalizerStrings.LocalizeString("Default configuration for this eq", "Default configuration for this eq");
            eqAllOff.Click += resetThisEq;
            eqAllOff.Tag = index;

            MenuItem eqAllDefault = new MenuItem();
            eqAllDefault.Header = LocalizerStrings.LocalizeString("Default configuration for all eqs", "Default configuration for all eqs");
            eqAllDefault.Click += resetAllEqs;

            contextMenu.Items.Add(eqAllOff);
            contextMenu.Items.Add(eqAllDefault);
            thisSlider.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Resets only the band whose index was stored in the menu item's Tag. The panel then
        /// redraws through the device change event, not directly.
        /// </summary>
        private void resetThisEq(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            ParametricEq band = channel.FreeBands[(int)item.Tag];
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("updateSlider", true);
            DSPDevice.GetInstance().setDefaultFreeEQ(band, dic);
        }

        /// <summary>
        /// Resets every free band of the device, with the same "updateSlider" true flag used for a
        /// single-band reset.
        /// </summary>
        private void resetAllEqs(object sender, RoutedEventArgs e)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("updateSlider", true);
            DSPDevice.GetInstance().setDefaultAllFreeEQ(dic);
        }

        /// <summary>
        /// Slider ticks hold raw BandGain with no offset, unlike the gain knob. The update is sent
        /// only when the value differs, so the slider echo from updateEQsSlider does not resend it.
        /// </summary>
        private void Slider_changedValueEvent(object sender)
        {
            VerticalSlider thisSlider = (VerticalSlider)sender;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            int index = eqSliders.IndexOf(thisSlider);
            int valor = thisSlider.Tick;

            Setup stp = DSPDevice.GetInstance().SelectedSetup;

            ParametricEq band = DSPDevice.GetInstance().SelectedChannel.FreeBands[index];

            // A null band means the slider was disabled by updateEQsSlider, so no change is sent
            // for it.
            if (band != null)
            {
                if (valor != band.BandGain)
                {
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("updateSlider", false);
                    DaldeLor.Logic.DSPDevice.GetInstance().changeParametricFreeEqParameter(band, channel, valor, EqParameter.BandGain, dic);
                }
            }
        }

        /// <summary>
        /// Exactly one slider stays selected. All are cleared, the sender is set, and its index is
        /// stored before the knobs refresh, because updateFineTuning reads the stored index.
        /// </summary>
        private void Slider_changedSelectionEvent(object sender)
        {
            VerticalSlider thisSlider = (VerticalSlider)sender;

            foreach (VerticalSlider thatSlider in eqSliders) //desselecciono todos
            {
                thatSlider.IsSelected = false;
            }
            thisSlider.IsSelected = true; //selecciono el mío
            DSPGeneralSettings.GetInstance().setIntForKey("selectedBasicEqBand", eqSliders.IndexOf(thisSlider));

            updateFineTuning();
        }

        /// <summary>
        /// Moves the selection one band left or right and stays put at either end. For example,
        /// Left from 0 keeps 0 and Right from 6 keeps 6. Any other key selects band 0. The stored
        /// index is updated before the knobs refresh.
        /// </summary>
        private void Slider_arrowPressedEvent(object sender, Key key)
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedBasicEqBand", 0);
            int newSliderIndex = 0;
            System.Console.WriteLine("oldIndex " + index);

            if (key == Key.Left) newSliderIndex = (index - 1) >= 0 ? index - 1 : index;
            else if (key == Key.Right) newSliderIndex = (index + 1) < eqSliders.Count ? index + 1 : index;

            System.Console.WriteLine("newSliderIndex' " + newSliderIndex);

            //desselecciono
            VerticalSlider oldSlider = (VerticalSlider)eqSliders[index];
            oldSlider.IsSelected = false;

            //selecciono el nuevo
            VerticalSlider newSlider = (VerticalSlider)eqSliders[newSliderIndex];
            newSlider.IsSelected = true;
            DSPGeneralSettings.GetInstance().setIntForKey("selectedBasicEqBand", eqSliders.IndexOf(newSlider));

            updateFineTuning();
        }

        #region Channel listener

        /// <summary>
        /// All four handled change kinds run the same full refresh of sliders, labels and knobs.
        /// Every other change kind is ignored.
        /// </summary>
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            switch (change)
            {
                case TypeChangeEnum.EqModificado: //para un refresco más completo
                    // The event may be raised off the UI thread, so the refresh is marshalled to
                    // the dispatcher. Invoke is synchronous, so the raiser waits until the
                    // controls are redrawn.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        this.updateEQs();
                        this.updateFineTuning();
                    }));
                    break;
                case TypeChangeEnum.EqPresetChanged:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        this.updateEQs();
                        this.updateFineTuning();
                    }));
                    break;
                case TypeChangeEnum.EqPresetModificado:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        this.updateEQs();
                        this.updateFineTuning();
                    }));
                    break;
                case TypeChangeEnum.ChangeChannel:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        this.updateEQs();
                        this.updateFineTuning();
                    }));
                    break;
                default:
                    break;
            }
        }
        
        #endregion
    }
}

/*
 * Keeps a 30-band equalizer view in step with the selected channel of the DSPDevice singleton and
 * turns user gestures on it into device change requests. Every refresh reads the band index stored
 * under "selectedEqBand" in DSPGeneralSettings and checks Setup.areChangesAllowed. When that is
 * true, the channel's own Bands are shown and edited; otherwise each band is mapped through
 * getEquivalentFreeEq, and bands with no equivalent are shown disabled. Sliders, knobs, the bypass
 * button and the reset menu items only send requests to DSPDevice; the screen is redrawn when
 * DSPDevice raises its change event, which is marshalled to the UI thread. initSliders must fill
 * the three control lists before any refresh runs.
 */
using DaldeLor;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Filters.EQs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ELTETO.Graphic.Panels
{
    /// <summary>
    /// Lógica de interacción para TuningEQPanel.xaml
    /// </summary>
    public partial class TuningEQPanel : UserControl
    {
        #region Private Attributes
        /// <summary>
        /// Band sliders in band order, so a slider's position in this list is the index used into
        /// channel.Bands and the value stored as "selectedEqBand".
        /// </summary>
        private ArrayList eqSliders = new ArrayList();
        /// <summary>
        /// Gain labels above the sliders, indexed like eqSliders; updateEQsDisplay loops over this
        /// list's count.
        /// </summary>
        private ArrayList eqGainTextBlocks = new ArrayList();
        /// <summary>
        /// Frequency labels below the sliders, indexed like eqSliders; updateEQsTextBlocks loops
        /// over this list's count.
        /// </summary>
        private ArrayList eqFreqTextBlocks = new ArrayList();
        #endregion Private Attributes

        #region Constructor
        public TuningEQPanel()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Private Methods
        /// <summary>
        /// Wires the handlers, sets the bypass icons, fills the control lists and refreshes theme,
        /// bypass, bars and knobs. Only then does it start listening to the device, so the first
        /// device event arrives after the lists exist.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ThemeMonitor.GetInstance().changeEvent += TuningEQPanel_changeEvent; // Subscribe to Theme events

            // Each knob handler turns the knob's new tick into a gain, Delta or Q request for the
            // band in "selectedEqBand".
            gainKnob.rotationEvent -= GainKnob_rotationEvent;
            gainKnob.rotationEvent += GainKnob_rotationEvent; // Subscribe to knob rotation events
            foKnob.rotationEvent -= FoKnob_rotationEvent;
            foKnob.rotationEvent += FoKnob_rotationEvent;
            qKnob.rotationEvent -= QKnob_rotationEvent;
            qKnob.rotationEvent += QKnob_rotationEvent;

            eqBypassButton.clickEvent -= EqBypassButton_clickEvent;
            eqBypassButton.clickEvent += EqBypassButton_clickEvent;

            // NotSelected is the state updateEQsBypass uses while BypassEQs is true, and Selected
            // while the EQs are active, so these two icons follow that inverted mapping.
            eqBypassButton.setIconForState(new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_tuning_off.png", System.UriKind.Relative)), ButtonState.NotSelected);
            eqBypassButton.setIconForState(new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/tab_bar_tuning_on.png", System.UriKind.Relative)), ButtonState.Selected);

            // Must run before the update calls. They index the three lists by band, and
            // updateEQsSelection would index into an empty eqSliders.
            if (eqSliders.Count == 0) initSliders();
            updateTheme();
            updateEQsBypass();
            updateEQs();
            updateFineTuning();

            // Subscribed after the initial refresh, so device events only ever update a panel
            // whose controls are already populated.
            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent; // Subscribe to DSPDevice change events
        }

        /// <summary>
        /// Only the two singleton subscriptions are removed, because those delegates keep the panel
        /// referenced from ThemeMonitor and DSPDevice. Knob and slider handlers belong to the
        /// panel's own controls.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ThemeMonitor.GetInstance().changeEvent -= TuningEQPanel_changeEvent; // Unsubscribe to Theme events
            DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent; // Unsubscribe to DSPDevice change events
        }

        /// <summary>
        /// Gathers the XAML controls into lists in band order 0 to 29. Reordering here or in the
        /// XAML shifts which band each control edits and displays.
        /// </summary>
        private void initSliders()
        {
            eqSliders.Add(this.eqSlider0);
            eqSliders.Add(this.eqSlider1);
            eqSliders.Add(this.eqSlider2);
            eqSliders.Add(this.eqSlider3);
            eqSliders.Add(this.eqSlider4);
            eqSliders.Add(this.eqSlider5);
            eqSliders.Add(this.eqSlider6);
            eqSliders.Add(this.eqSlider7);
            eqSliders.Add(this.eqSlider8);
            eqSliders.Add(this.eqSlider9);
            eqSliders.Add(this.eqSlider10);
            eqSliders.Add(this.eqSlider11);
            eqSliders.Add(this.eqSlider12);
            eqSliders.Add(this.eqSlider13);
            eqSliders.Add(this.eqSlider14);
            eqSliders.Add(this.eqSlider15);
            eqSliders.Add(this.eqSlider16);
            eqSliders.Add(this.eqSlider17);
            eqSliders.Add(this.eqSlider18);
            eqSliders.Add(this.eqSlider19);
            eqSliders.Add(this.eqSlider20);
            eqSliders.Add(this.eqSlider21);
            eqSliders.Add(this.eqSlider22);
            eqSliders.Add(this.eqSlider23);
            eqSliders.Add(this.eqSlider24);
            eqSliders.Add(this.eqSlider25);
            eqSliders.Add(this.eqSlider26);
            eqSliders.Add(this.eqSlider27);
            eqSliders.Add(this.eqSlider28);
            eqSliders.Add(this.eqSlider29);

            eqGainTextBlocks.Add(this.eqValue0);
            eqGainTextBlocks.Add(this.eqValue1);
            eqGainTextBlocks.Add(this.eqValue2);
            eqGainTextBlocks.Add(this.eqValue3);
            eqGainTextBlocks.Add(this.eqValue4);
            eqGainTextBlocks.Add(this.eqValue5);
            eqGainTextBlocks.Add(this.eqValue6);
            eqGainTextBlocks.Add(this.eqValue7);
            eqGainTextBlocks.Add(this.eqValue8);
            eqGainTextBlocks.Add(this.eqValue9);
            eqGainTextBlocks.Add(this.eqValue10);
            eqGainTextBlocks.Add(this.eqValue11);
            eqGainTextBlocks.Add(this.eqValue12);
            eqGainTextBlocks.Add(this.eqValue13);
            eqGainTextBlocks.Add(this.eqValue14);
            eqGainTextBlocks.Add(this.eqValue15);
            eqGainTextBlocks.Add(this.eqValue16);
            eqGainTextBlocks.Add(this.eqValue17);
            eqGainTextBlocks.Add(this.eqValue18);
            eqGainTextBlocks.Add(this.eqValue19);
            eqGainTextBlocks.Add(this.eqValue20);
            eqGainTextBlocks.Add(this.eqValue21);
            eqGainTextBlocks.Add(this.eqValue22);
            eqGainTextBlocks.Add(this.eqValue23);
            eqGainTextBlocks.Add(this.eqValue24);
            eqGainTextBlocks.Add(this.eqValue25);
            eqGainTextBlocks.Add(this.eqValue26);
            eqGainTextBlocks.Add(this.eqValue27);
            eqGainTextBlocks.Add(this.eqValue28);
            eqGainTextBlocks.Add(this.eqValue29);

            eqFreqTextBlocks.Add(this.eqFo0);
            eqFreqTextBlocks.Add(this.eqFo1);
            eqFreqTextBlocks.Add(this.eqFo2);
            eqFreqTextBlocks.Add(this.eqFo3);
            eqFreqTextBlocks.Add(this.eqFo4);
            eqFreqTextBlocks.Add(this.eqFo5);
            eqFreqTextBlocks.Add(this.eqFo6);
            eqFreqTextBlocks.Add(this.eqFo7);
            eqFreqTextBlocks.Add(this.eqFo8);
            eqFreqTextBlocks.Add(this.eqFo9);
            eqFreqTextBlocks.Add(this.eqFo10);
            eqFreqTextBlocks.Add(this.eqFo11);
            eqFreqTextBlocks.Add(this.eqFo12);
            eqFreqTextBlocks.Add(this.eqFo13);
            eqFreqTextBlocks.Add(this.eqFo14);
            eqFreqTextBlocks.Add(this.eqFo15);
            eqFreqTextBlocks.Add(this.eqFo16);
            eqFreqTextBlocks.Add(this.eqFo17);
            eqFreqTextBlocks.Add(this.eqFo18);
            eqFreqTextBlocks.Add(this.eqFo19);
            eqFreqTextBlocks.Add(this.eqFo20);
            eqFreqTextBlocks.Add(this.eqFo21);
            eqFreqTextBlocks.Add(this.eqFo22);
            eqFreqTextBlocks.Add(this.eqFo23);
            eqFreqTextBlocks.Add(this.eqFo24);
            eqFreqTextBlocks.Add(this.eqFo25);
            eqFreqTextBlocks.Add(this.eqFo26);
            eqFreqTextBlocks.Add(this.eqFo27);
            eqFreqTextBlocks.Add(this.eqFo28);
            eqFreqTextBlocks.Add(this.eqFo29);

            foreach (VerticalSlider vs in eqSliders)
            {
                // Slider Tick carries BandGain directly, in the same half-dB steps shown as
                // BandGain/2. These limits match the gain knob's base of -60 and its top of -60 +
                // 80 = 20.
                vs.MinorTick = -60;
                vs.MajorTick = 20;
                // Value changes become gain requests, selection changes move "selectedEqBand", and
                // a right-button release builds that slider's reset menu.
                vs.changedValueEvent += Slider_changedValueEvent;
                vs.changedSelectionEvent += Slider_changedSelectionEvent;
                vs.MouseRightButtonUp += Slider_MouseRightButtonUp;
            }
        }

        /// <summary>
        /// Update this theme panel
        /// </summary>
        private void updateTheme()
        {
            // The per-band labels pick their foreground from the theme while they fill in their
            // text, so a theme change reruns both label refreshes.
            updateEQsDisplay();
            updateEQsTextBlocks();

            // Background image
            backgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/back_eqs_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", System.UriKind.Relative));

            // EQ TextBlocks
            gainBlock.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                                      ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                                      : new SolidColorBrush(Constants.kEltarenColorFontNight);
            // As for gainBlock, only Theme.Day selects the day colour; any other theme value falls
            // to the night colour, and a new brush is built on each refresh.
            foBlock.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                                      ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                                      : new SolidColorBrush(Constants.kEltarenColorFontNight);
            qBlock.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                                      ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                                      : new SolidColorBrush(Constants.kEltarenColorFontNight);

            gainValueBlock.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                                      ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                                      : new SolidColorBrush(Constants.kEltarenColorFontNight);
            foValueBlock.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                                      ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                                      : new SolidColorBrush(Constants.kEltarenColorFontNight);
            qValueBlock.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                                      ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                                      : new SolidColorBrush(Constants.kEltarenColorFontNight);
        }

        /// <summary>
        /// Refreshes the three knobs and their texts for the band in "selectedEqBand". It runs on
        /// load, on selection change and after most device events.
        /// </summary>
        private void updateFineTuning()
        {
            updateGainFineTuning();
            updateFoFineTuning();
            updateQFineTuning();
        }

        #region GAIN
        private void updateGainFineTuning()
        {
            // The knob position is set first, then the numeric text, then the caption.
            updateGainFineTuningController();
            updateGainFineTuningDisplay();
            updateGainFineTextBlock();
        }

        /// <summary>
        /// Skipped while the user drags the knob. The device change that the knob's own request
        /// triggers calls updateFineTuning again, and the guard keeps that refresh from moving the
        /// knob under the mouse.
        /// </summary>
        private void updateGainFineTuningController()
        {
            if (!gainKnob.IsDragging())
            {
                Setup setup = DSPDevice.GetInstance().SelectedSetup;
                if (setup == null) return;

                // Stored band index, 0 when never set. It is not range-checked here, so it must
                // stay within the channel's Bands.
                int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
                ParametricEq selectedEQ = DSPDevice.GetInstance().SelectedChannel.Bands[index];
                ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);

                gainKnob.Ticks = 80;
                // Tick is BandGain + 60: BandGain -60 gives tick 0, 0 gives 60 and 20 gives 80,
                // and GainKnob_rotationEvent applies the reverse -60. In restricted mode with no
                // free equivalent, neither branch runs and the knob keeps its previous tick.
                if (setup.areChangesAllowed())
                    gainKnob.Tick = selectedEQ.BandGain - -60;
                else if (!setup.areChangesAllowed() && selectedEQFree != null)
                    gainKnob.Tick = selectedEQFree.BandGain - -60;
            }
        }

        /// <summary>
        /// Not gated on dragging, so the text is rewritten whenever updateFineTuning runs,
        /// including during a drag.
        /// </summary>
        private void updateGainFineTuningDisplay()
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            if (setup == null) return;

            ParametricEq selectedEQ = DSPDevice.GetInstance().SelectedChannel.Bands[index];
            ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);

            // BandGain is halved and shown with two decimals and a "db" suffix; for example,
            // BandGain -7 gives "-3.50db". Invariant culture keeps the decimal point regardless of
            // the system locale.
            if (setup.areChangesAllowed())
                gainValueBlock.Text = (selectedEQ.BandGain / 2f).ToString("0.00", CultureInfo.InvariantCulture) + "db";
            else if (!setup.areChangesAllowed() && selectedEQFree != null)
                gainValueBlock.Text = (selectedEQFree.BandGain / 2f).ToString("0.00", CultureInfo.InvariantCulture) + "db";
        }

        private void updateGainFineTextBlock()
        {
            gainBlock.Text = LocalizerStrings.LocalizeString("Gain", "Gain");
        }
        #endregion GAIN

        #region FO
        private void updateFoFineTuning()
        {
            updateFoFineTuningController();
            updateFoFineTuningDisplay();
            updateFoFineTextBlock();
        }

        /// <summary>
        /// Same drag guard and mode choice as the gain controller, applied to the band's Delta
        /// offset instead of its gain.
        /// </summary>
        private void updateFoFineTuningController()
        {
            if (!foKnob.IsDragging())
            {
                Setup setup = DSPDevice.GetInstance().SelectedSetup;
                if (setup == null) return;

                int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
                ParametricEq selectedEQ = DSPDevice.GetInstance().SelectedChannel.Bands[index];
                ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);

                foKnob.Ticks = 21;
                // Tick is Delta + 6, so Delta -6 gives tick 0 and Delta 0 gives tick 6;
                // FoKnob_rotationEvent subtracts 6 again.
                if (setup.areChangesAllowed())
                {
                    foKnob.Tick = selectedEQ.Delta - -6;
                }
                else if (!setup.areChangesAllowed() && selectedEQFree != null)
                {
                    foKnob.Tick = selectedEQFree.Delta - -6;
                }
            }
        }

        /// <summary>
        /// Shows the band's central frequency from getCentralFreq rather than the Delta the knob
        /// edits. In restricted mode with no free equivalent it returns and leaves the previous
        /// text.
        /// </summary>
        private void updateFoFineTuningDisplay()
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
            ParametricEq selectedEQ = DSPDevice.GetInstance().SelectedChannel.Bands[index];
            ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            if (setup == null) return;

            string toPrint = "";
            int f = 0;
            if (setup.areChangesAllowed())
            {
                toPrint = selectedEQ.getCentralFreq().ToString();
                f = selectedEQ.getCentralFreq();
            }
            else if (!setup.areChangesAllowed() && selectedEQFree != null)
            {
                toPrint = selectedEQFree.getCentralFreq().ToString();
                f = selectedEQFree.getCentralFreq();
            }
            else
            {
                return;
            }

            // From 1000 Hz up, the text is the thousands, then "k", then the remaining three
            // digits with trailing zeros dropped. So 1250 becomes "1k25", 2000 becomes "2k", 12500
            // becomes "12k5" and 1005 keeps its inner zeros as "1k005". Below 1000 the plain
            // number from ToString stays, as in "500".
            if (f >= 1000)
            {
                int k = f;
                int unidad_miles = k / 1000;
                int residuo1 = k % 1000;
                toPrint = String.Format("{0}k", unidad_miles);
                int centena_residuo1 = residuo1 / 100;
                residuo1 = residuo1 % 100;
                int decenas_residuo1 = residuo1 / 10;
                int unidades_residuo1 = residuo1 % 10;

                // The tests run from the units digit upward, so the lowest nonzero digit decides
                // how many remainder digits are written; a zero remainder adds nothing.
                if (unidades_residuo1 > 0)
                    toPrint += String.Format("{0}{1}{2}", centena_residuo1, decenas_residuo1, unidades_residuo1);
                else if (decenas_residuo1 > 0)
                    toPrint += String.Format("{0}{1}", centena_residuo1, decenas_residuo1);
                else if(centena_residuo1 > 0)
                    toPrint += String.Format("{0}", centena_residuo1);
            }

            // "Hz" is appended in both cases, giving for example "1k25Hz" or "500Hz".
            foValueBlock.Text = toPrint + "Hz";
        }

        private void updateFoFineTextBlock()
        {
            foBlock.Text = LocalizerStrings.LocalizeString("Fo", "Fo");
        }
        #endregion FO

        #region Q
        private void updateQFineTuning()
        {
            updateQFineTuningController();
            updateQFineTuningDisplay();
            updateQFineTextBlock();
        }

        /// <summary>
        /// The Q knob uses ten ticks per 1.0 of Q above 1.0 and is skipped during a drag, like the
        /// other knobs.
        /// </summary>
        private void updateQFineTuningController()
        {
            if (!qKnob.IsDragging())
            {
                int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
                Setup setup = DSPDevice.GetInstance().SelectedSetup;
                if (setup == null) return;

                ParametricEq selectedEQ = DSPDevice.GetInstance().SelectedChannel.Bands[index];
                ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);
                qKnob.Ticks = 140;
                // The int cast truncates. Q 4.5 gives tick 35, but Q 1.25 gives 2, which
                // QKnob_rotationEvent reads back as 1.2. Tick 140 would correspond to Q 15.0.
                if (setup.areChangesAllowed())
                    qKnob.Tick = (int)(10 * (selectedEQ.QFactor - 1));
                else if (!setup.areChangesAllowed() && selectedEQFree != null)
                    qKnob.Tick = (int)(10 * (selectedEQFree.QFactor - 1));
            }
        }

        private void updateQFineTuningDisplay()
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            if (setup == null) return;

            ParametricEq selectedEQ = DSPDevice.GetInstance().SelectedChannel.Bands[index];
            ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);

            // Q is shown with two decimals in invariant culture, so 4.5 appears as "4.50". In
            // restricted mode with no free equivalent, the old text stays.
            if (setup.areChangesAllowed())
                qValueBlock.Text = selectedEQ.QFactor.ToString("0.00", CultureInfo.InvariantCulture);
            else if (!setup.areChangesAllowed() && selectedEQFree != null)
                qValueBlock.Text = selectedEQFree.QFactor.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private void updateQFineTextBlock()
        {
            qBlock.Text = LocalizerStrings.LocalizeString("Q", "Q");
        }
        #endregion Q

        /// <summary>
        /// Selected means the EQs are active and NotSelected means BypassEQs is true. In restricted
        /// mode the button is Disabled whatever the channel's bypass flag is.
        /// </summary>
        private void updateEQsBypass()
        {
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            if (setup == null) return;

            if (setup.areChangesAllowed())
                eqBypassButton.State = DSPDevice.GetInstance().SelectedChannel.BypassEQs ? ButtonState.NotSelected : ButtonState.Selected;
            else
                eqBypassButton.State = ButtonState.Disabled;
        }

        /// <summary>
        /// Refreshes the sliders (and with them the selection), then the gain labels, then the
        /// frequency labels.
        /// </summary>
        private void updateEQs()
        {
            updateEQsSlider();
            updateEQsDisplay();
            updateEQsTextBlocks();
        }

        /// <summary>
        /// Restores the highlighted slider from "selectedEqBand". It only sets IsSelected to true
        /// and never clears the flag on other sliders.
        /// </summary>
        private void updateEQsSelection()
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);

            VerticalSlider selectedSlider = (VerticalSlider)eqSliders[index];
            Setup setup = DSPDevice.GetInstance().SelectedSetup;

            // With changes allowed, updateEQsSlider has enabled every slider, so the stored band
            // is selected directly.
            if (setup.areChangesAllowed())
            {
                selectedSlider.IsSelected = true;
            }
            else
            {
                if (selectedSlider.Enabled)
                {
                    selectedSlider.IsSelected = true;
                }
                else
                {// seleccionar el primero que encuentre
                    // A disabled slider, meaning a band with no free equivalent, cannot keep the
                    // selection. The first enabled slider from index 0 takes it and its index is
                    // written back; if bands 0 to 4 are disabled, "selectedEqBand" becomes 5. If
                    // none is enabled, nothing is selected and the stored index stays.
                    foreach (VerticalSlider vs in eqSliders)
                    {
                        if (vs.Enabled)
                        {
                            vs.IsSelected = true;
                            DSPGeneralSettings.GetInstance().setIntForKey("selectedEqBand", eqSliders.IndexOf(vs));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes each band's gain onto its slider and enables or disables the slider by mode. It
        /// then reapplies the selection, which relies on the Enabled flags just set.
        /// </summary>
        private void updateEQsSlider()
        {
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            Setup setup = DSPDevice.GetInstance().SelectedSetup;

            if (channel == null || setup == null) return;

            // Loops over eqSliders.Count and indexes channel.Bands with the same i, so the channel
            // must have at least as many bands as there are sliders.
            for (int i = 0; i < eqSliders.Count; ++i)
            {
                ParametricEq bandEQ = channel.Bands[i];
                VerticalSlider vs = (VerticalSlider)eqSliders[i];
                // A slider being dragged keeps its tick, so refreshes triggered by its own gain
                // requests do not fight the mouse.
                if (setup.areChangesAllowed())
                {
                    if(vs.Enabled == false) vs.Enabled = true;

                    // Tick To Slider
                    if (!vs.IsDragging)
                        vs.Tick = bandEQ.BandGain;
                }
                else
                {
                    ParametricEq freeEQ = channel.getEquivalentFreeEq(bandEQ);
                    if (freeEQ != null)
                    {
                        if (vs.Enabled == false) vs.Enabled = true;

                        // Tick To Slider
                        if (!vs.IsDragging)
                            vs.Tick = freeEQ.BandGain;
                    }
                    else
                    {
                        // A band with no free equivalent is zeroed and disabled even while
                        // dragged; updateEQsDisplay shows "---" for the same case.
                        vs.Tick = 0;
                        if (vs.Enabled) vs.Enabled = false;
                    }
                }
            }
            updateEQsSelection();
        }
        
        /// <summary>
        /// Fills the labels above the sliders with BandGain halved to one decimal, so BandGain 5
        /// shows "2.5", and recolours every label for the current theme.
        /// </summary>
        private void updateEQsDisplay()
        {
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            if (channel == null || setup == null) return;

            for (int i = 0; i < eqGainTextBlocks.Count; ++i)
            {
                ParametricEq bandEQ = channel.Bands[i];
                TextBlock tb = (TextBlock)eqGainTextBlocks[i];
                if (setup.areChangesAllowed())
                {
                    float bg = ((float)bandEQ.BandGain) / 2f;
                    tb.Text = bg.ToString("0.0", CultureInfo.InvariantCulture);
                }
                else
                {
                    ParametricEq freeEQ = channel.getEquivalentFreeEq(bandEQ);
                    if (freeEQ != null)
                    {
                        float bg = ((float)freeEQ.BandGain) / 2f;
                        tb.Text = bg.ToString("0.0", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        tb.Text = "---";
                    }
                }

                // Display Changes on the panel
                tb.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                                ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                                : new SolidColorBrush(Constants.kEltarenColorFontNight);
            }
        }

        /// <summary>
        /// Fills the frequency labels through ParametricEq.StringCentralFrequency and colours each
        /// one to flag bands that differ from the untouched state.
        /// </summary>
        private void updateEQsTextBlocks()
        {
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            if (channel == null || setup == null) return;

            for (int i = 0; i < eqFreqTextBlocks.Count; ++i)
            {
                ParametricEq bandEQ = channel.Bands[i];
                TextBlock tb = (TextBlock)eqFreqTextBlocks[i];
                if (setup.areChangesAllowed())
                {
                    int freq = bandEQ.getCentralFreq();
                    tb.Text = ParametricEq.StringCentralFrequency(freq);

                    // A band counts as untouched only when gain is 0, Delta is 0 and Q is exactly
                    // 4.5; it then uses the theme font colour. Any other combination, such as Q
                    // 4.4 with gain and Delta at 0, is drawn in kSelectedGradientColor. The Q test
                    // is an exact floating-point equality.
                    if (bandEQ.BandGain == 0 && bandEQ.Delta == 0 && bandEQ.QFactor == 4.5)
                        tb.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                            ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                            : new SolidColorBrush(Constants.kEltarenColorFontNight);
                    else
                        tb.Foreground = new SolidColorBrush(Constants.kSelectedGradientColor);
                }
                else
                {
                    ParametricEq freeEQ = channel.getEquivalentFreeEq(bandEQ);
                    if (freeEQ != null)
                    {
                        int freq = freeEQ.getCentralFreq();
                        tb.Text = ParametricEq.StringCentralFrequency(freq);

                        if (freeEQ.BandGain == 0 && freeEQ.Delta == 0 && freeEQ.QFactor == 4.5)
                            tb.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                                ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                                : new SolidColorBrush(Constants.kEltarenColorFontNight);
                        else
                            tb.Foreground = new SolidColorBrush(Constants.kSelectedGradientColor);
                    }
                    else
                    {
                        // With no free equivalent, the label uses the band's Fo instead of
                        // getCentralFreq and always takes the theme colour, so disabled bands are
                        // never highlighted.
                        int freq = bandEQ.Fo;
                        tb.Text = ParametricEq.StringCentralFrequency(freq);
                        tb.Foreground = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day
                            ? new SolidColorBrush(Constants.kEltarenColorFontDay)
                            : new SolidColorBrush(Constants.kEltarenColorFontNight);
                    }
                }
            }
        }

        /// <summary>
        /// Requests the opposite of the channel's current BypassEQs. The button state is not
        /// changed here; updateEQsBypass sets it when DSPDevice reports onChangeParametricBypass.
        /// </summary>
        private void EqBypassButton_clickEvent(RoundedButton sender)
        {
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            DSPDevice.GetInstance().changeParametricEqBypass(channel, !channel.BypassEQs);
        }

        /// <summary>
        /// Knob rotation event
        /// </summary>
        /// <param name="sender"></param>
        private void QKnob_rotationEvent(RotaryKnob sender)
        {
            // Reverses the controller mapping: tick 35 gives 1.0 + 3.5 = 4.5. Division by 10.0 is
            // floating-point, so each tick is a 0.1 step.
            int tick = sender.Tick;
            double newQ = 1.0 + tick / 10.0;
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            ParametricEq selectedEQ = channel.Bands[index];
            ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);

            // A request is sent only when the new value differs from the stored one, so a tick
            // that maps back to the current Q sends nothing. "updateSlider" is false here, whereas
            // the reset handlers pass true.
            if (setup.areChangesAllowed() && newQ != selectedEQ.QFactor)
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", false);
                DSPDevice.GetInstance().changeParametricEqParameter(selectedEQ, channel, newQ, EqParameter.Q, accessoryData);
            }
            else if (!setup.areChangesAllowed() && selectedEQFree != null)
            {
                if (newQ != selectedEQFree.QFactor)
                {
                    Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                    accessoryData.Add("updateSlider", false);
                    DSPDevice.GetInstance().changeParametricFreeEqParameter(selectedEQFree, channel, newQ, EqParameter.Q, accessoryData);
                }
            }
        }

        /// <summary>
        /// Knob rotation event
        /// </summary>
        /// <param name="sender"></param>
        private void FoKnob_rotationEvent(RotaryKnob sender)
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            ParametricEq selectedEQ = channel.Bands[index];
            ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);

            // Tick 0 gives Delta -6 and tick 6 gives Delta 0, reversing the +6 in
            // updateFoFineTuningController.
            int newFo = -6 + sender.Tick;
            if (setup.areChangesAllowed() && newFo != selectedEQ.Delta)
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", false);
                // With changes allowed, the band's own Delta is changed. In restricted mode its
                // free equivalent goes through changeParametricFreeEqParameter, and nothing is
                // sent if the band has none.
                DSPDevice.GetInstance().changeParametricEqParameter(selectedEQ, channel, newFo, EqParameter.DELTA, accessoryData);
            }
            else if (!setup.areChangesAllowed() && selectedEQFree != null)
            {
                if (newFo != selectedEQFree.Delta)
                {
                    Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                    accessoryData.Add("updateSlider", false);
                    DSPDevice.GetInstance().changeParametricFreeEqParameter(selectedEQFree, channel, newFo, EqParameter.DELTA, accessoryData);
                }
            }
        }

        /// <summary>
        /// Knob rotation event
        /// </summary>
        /// <param name="sender"></param>
        private void GainKnob_rotationEvent(RotaryKnob sender)
        {
            int index = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            ParametricEq selectedEQ = channel.Bands[index];
            ParametricEq selectedEQFree = DSPDevice.GetInstance().SelectedChannel.getEquivalentFreeEq(selectedEQ);

            // Tick 0 gives BandGain -60 (shown as -30.00db) and tick 80 gives 20 (shown as
            // 10.00db), reversing the +60 in updateGainFineTuningController.
            int newGain = -60 + sender.Tick;
            if (setup.areChangesAllowed() && newGain != selectedEQ.BandGain)
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", false);
                DSPDevice.GetInstance().changeParametricEqParameter(selectedEQ, channel, newGain, EqParameter.GAIN, accessoryData);
            }
            else if (!setup.areChangesAllowed() && selectedEQFree != null)
            {
                if (newGain != selectedEQFree.BandGain)
                {
                    Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                    accessoryData.Add("updateSlider", false);
                    DSPDevice.GetInstance().changeParametricFreeEqParameter(selectedEQFree, channel, newGain, EqParameter.GAIN, accessoryData);
                }
            }
        }

        /// <summary>
        /// Slider right_click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Slider_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Rebuilds a two-item reset menu on every right-button release and assigns it to this
            // slider. The slider's position in eqSliders is the band index.
            VerticalSlider vs = (VerticalSlider)sender;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            int index = eqSliders.IndexOf(vs);
            ParametricEq selectedEQ = channel.Bands[index];
           
            var contextC = new ContextMenu();
            MenuItem oneOption = new MenuItem();
            oneOption.Header = LocalizerStrings.LocalizeString("Default configuration for this eq", "Default configuration for this eq");
            oneOption.Click += resetThisEq;
            // The band index travels in Tag and is unboxed by resetThisEq, so the single-band
            // reset does not depend on the current "selectedEqBand".
            oneOption.Tag = index;

            MenuItem allOption = new MenuItem();
            allOption.Header = LocalizerStrings.LocalizeString("Default configuration for all eqs", "Default configuration for all eqs");
            allOption.Click += resetAllEqs;
            contextC.Items.Add(oneOption);
            contextC.Items.Add(allOption);

            vs.ContextMenu = contextC;
        }

        /// <summary>
        /// resetEQ click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resetThisEq(object sender, RoutedEventArgs e)
        {
            // Resets the band whose index sits in the menu item's Tag, or that band's free
            // equivalent in restricted mode, with "updateSlider" set to true. The handler
            // refreshes nothing itself.
            MenuItem menu = (MenuItem)sender;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            ParametricEq bandEq = channel.Bands[(int)menu.Tag];
            Setup setup = DSPDevice.GetInstance().SelectedSetup;

            if (setup.areChangesAllowed())
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", true);
                DSPDevice.GetInstance().setDefaultEQ(bandEq, accessoryData);
            }
            else
            {
                ParametricEq freeEq = channel.getEquivalentFreeEq(bandEq);
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", true);
                DSPDevice.GetInstance().setDefaultFreeEQ(freeEq, accessoryData);
            }
        }

        /// <summary>
        /// Reset all eqs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resetAllEqs(object sender, RoutedEventArgs e)
        {
            // Asks DSPDevice for the all-bands default, using setDefaultAllEQ or
            // setDefaultAllFreeEQ depending on the mode. Like resetThisEq, it refreshes nothing
            // itself.
            Setup setup = DSPDevice.GetInstance().SelectedSetup;

            if (setup.areChangesAllowed())
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", true);
                DSPDevice.GetInstance().setDefaultAllEQ(accessoryData);
            }
            else
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", true);
                DSPDevice.GetInstance().setDefaultAllFreeEQ(accessoryData);
            }
        }

        /// <summary>
        /// Change in the Slider Value
        /// </summary>
        /// <param name="sender"></param>
        private void Slider_changedValueEvent(object sender)
        {
            // Unlike the gain knob, the slider tick is BandGain itself with no offset, so tick -10
            // means BandGain -10, shown as "-5.0".
            VerticalSlider vs = (VerticalSlider)sender;
            Channel channel = DSPDevice.GetInstance().SelectedChannel;
            int index = eqSliders.IndexOf(vs);
            int newData = vs.Tick;
            Setup setup = DSPDevice.GetInstance().SelectedSetup;

            ParametricEq bandEQ = channel.Bands[index];

            // Equal values send nothing. In restricted mode a band with no free equivalent ignores
            // the slider entirely.
            if (setup.areChangesAllowed() && (newData != bandEQ.BandGain))
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", false);
                DSPDevice.GetInstance().changeParametricEqParameter(bandEQ, channel, newData, EqParameter.GAIN, accessoryData);
            }
            else if (!setup.areChangesAllowed())
            {
                ParametricEq freeEQ = channel.getEquivalentFreeEq(bandEQ);
                if (freeEQ != null)
                {
                    if (newData != freeEQ.BandGain)
                    {
                        Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                        accessoryData.Add("updateSlider", false);
                        DSPDevice.GetInstance().changeParametricFreeEqParameter(freeEQ, channel, newData, EqParameter.GAIN, accessoryData);
                    }
                }
            }
        }

        /// <summary>
        /// Change in the Slider Selecction
        /// </summary>
        /// <param name="sender"></param>
        private void Slider_changedSelectionEvent(object sender)
        {
            // Clears IsSelected on all thirty sliders before selecting the sender, so exactly one
            // stays highlighted. It then stores the index and refreshes only the knobs, because
            // bars and labels do not depend on the selected band.
            VerticalSlider selectedSlider = (VerticalSlider)sender;

            //Change Selection
            foreach (VerticalSlider vs in eqSliders)
            {
                vs.IsSelected = false;
            }
            selectedSlider.IsSelected = true;

            DSPGeneralSettings.GetInstance().setIntForKey("selectedEqBand", eqSliders.IndexOf(selectedSlider));
            this.updateFineTuning();
        }

        /// <summary>
        /// Moves the selection one band left or right and clamps at the ends: Left at 0 stays 0 and
        /// Right at 29 stays 29. Any other key leaves newSliderIndex at 0 and selects the first
        /// band. Only the previously stored slider is cleared.
        /// </summary>
        private void Slider_arrowPressedEvent(object sender, Key key)
        {
            int oldIndex = DSPGeneralSettings.GetInstance().intForKey("selectedEqBand", 0);
            int newSliderIndex = 0;
            Console.WriteLine("oldIndex " + oldIndex);

            if (key == Key.Left)
                newSliderIndex = (oldIndex - 1) >= 0 ? (oldIndex - 1) : oldIndex;
            else if (key == Key.Right)
                newSliderIndex = (oldIndex + 1) < eqSliders.Count ? (oldIndex + 1) : oldIndex;

            Console.WriteLine("newSliderIndex' " + newSliderIndex);

            VerticalSlider oldSlider = (VerticalSlider)eqSliders[oldIndex];
            oldSlider.IsSelected = false;

            VerticalSlider newSlider = (VerticalSlider)eqSliders[newSliderIndex];
            newSlider.IsSelected = true;

            DSPGeneralSettings.GetInstance().setIntForKey("selectedEqBand", eqSliders.IndexOf(newSlider));
            this.updateFineTuning();
        }
        #endregion Private Methods

        #region Theme Events
        /// <summary>
        /// A theme change repaints the background, captions and per-band labels but leaves knob
        /// positions and slider ticks alone.
        /// </summary>
        private void TuningEQPanel_changeEvent()
        {
            updateTheme();
        }
        #endregion Theme Events

        #region DSPDevice Events
        /// <summary>
        /// Each handled change is marshalled with Dispatcher.Invoke at Normal priority, which runs
        /// the refresh on the panel's UI thread and blocks the raising thread until it finishes.
        /// accessoryData is not read here.
        /// </summary>
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            DispatcherPriority DispatcherPriority = System.Windows.Threading.DispatcherPriority.Normal;
            switch (change)
            {
                // Setup
                case TypeChangeEnum.onImportacionSetup: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        // Order matters: in restricted mode updateEQs may rewrite "selectedEqBand"
                        // to the first enabled band, and updateFineTuning runs afterwards so the
                        // knobs read the corrected index.
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onjsonMapToSetup: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onSelectLoadedSetup: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onPaste: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.OnDeviceRecalibration: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onUnlink: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;

                // Channel
                case TypeChangeEnum.onChangeParametricBypass: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        // A bypass toggle changes no band values, so only the button state is
                        // refreshed.
                        updateEQsBypass();
                    })); break;
                case TypeChangeEnum.onChangeParametricBand: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onResetParametricEQ: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onResetAllEQ: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                // Point, gain, index and Q changes all get the full refresh, since any of them can
                // alter a bar, both of its labels and the knob values.
                case TypeChangeEnum.onChangeParametricPoint: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onChangeParametricGain: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onChangeParametricIndex: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onChangeParametricQ: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;
                case TypeChangeEnum.onAutoEqRollback: this.Dispatcher.Invoke(DispatcherPriority, new Action(() => {
                        updateEQs();
                        updateEQsBypass();
                        updateFineTuning();
                    })); break;

                // devices
                case TypeChangeEnum.onChangeStatus: break;
                // Status, sensor, full-write and failed-recall notices need no redraw. Any change
                // type not listed also passes through the switch without action.
                case TypeChangeEnum.onChangeSensor: break;
                case TypeChangeEnum.onWriteFullConfig: break;
                case TypeChangeEnum.onRecallLocalSetupFail: break;
            }
        }
        #endregion DSPDevice Events
    }
}

/*
 * Runs a grid of sixteen weight controls that set how much of each of two inputs feeds each of
 * eight outputs, with one total label per output. The constructor tags and indexes the controls,
 * colors them for the current theme, names the outputs after the device channels and then loads
 * the weights from the device's second input. When a control is edited, its output and input are
 * decoded from its Tag and sent to the device. Totals and per-control upper limits are recomputed
 * only when the device reports an alpha change or a preset load. The device observer is attached
 * between Loaded and Unloaded, and Unloaded also raises closingEvent.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

using DaldeLor;
using DaldeLor.Help;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic;
using DaldeLor.Logic.Inputs;

namespace ELTETO.Graphic.Panels
{

    public partial class USBInputRouting : UserControl
    {
        //  Closing event to back to main
        public event USBInputRoutingPanelClosingEvent closingEvent;

        /// <summary>
        /// Eight inner ArrayLists, one per output row in grid order, each holding that row's two
        /// RoutingWeight controls, so an element is addressed as [output][input].
        /// </summary>
        private ArrayList routingWeights = new ArrayList();
        /// <summary>
        /// The eight per-output total Labels in row order, indexed by the same output index as
        /// routingWeights.
        /// </summary>
        private ArrayList totalsLists = new ArrayList();

        public USBInputRouting()
        {
            // initRoutingWeights must run before the other three calls: updateTheme loops over
            // totalsLists, and updateRoutingWeight indexes both lists, which would throw on empty
            // lists.
            this.InitializeComponent();
            this.initRoutingWeights();
            this.updateTheme();
            this.updateLabels();
            this.updateRoutingWeight();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //  Add observer to update theme
            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //  Remove observer from updatimg theme
            DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;

            //  Raise closing event to back to main
            if (closingEvent != null)
            {
                // Raised after the observer is removed, so no device change can reach this panel
                // once the owner switches back.
                closingEvent();
            }
        }

        private void updateTheme()
        {
            //      Label subtitle text
            System.Windows.Media.Color infoColor = new System.Windows.Media.Color();
            // Any theme other than Light gets the night font color.
            if (ThemeMonitor.GetInstance().CurrentTheme == Theme.Day)
            {
                infoColor = Constants.kEltarenColorFontDay;
            }
            else
            {
                infoColor = Constants.kEltarenColorFontNight;
            }
            //      Title
            this.routingTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);

            //      Channels
            //          Input
            this.inputsTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.inputCh0TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.inputCh1TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            //          Output
            this.outputsTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.outputCh0TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.outputCh1TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.outputCh2TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.outputCh3TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.outputCh4TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.outputCh5TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.outputCh6TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            this.outputCh7TextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            //          Totals
            this.weghtTotalTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);

            //  Routing background
            this.backgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/background_free" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            //  Routing in outs background
            this.routingInputsBackgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/back_out_power_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            //  Total labels color
            foreach (Label totalLabel in totalsLists)
            {
                // Total labels are reached through totalsLists rather than by name, which is why
                // this loop does nothing if it runs before initRoutingWeights.
                totalLabel.Foreground = new System.Windows.Media.SolidColorBrush(infoColor);
            }
        }

        /// <summary>
        /// Called only from the constructor, so channel names are read once and an alias changed
        /// later is not shown until the panel is rebuilt.
        /// </summary>
        private void updateLabels()
        {
            this.routingTextBlock.Text = LocalizerStrings.LocalizeString("USB routing", "USB routing");
            this.weghtTotalTextBlock.Content = LocalizerStrings.LocalizeString("Total", "Total");
            this.inputsTextBlock.Text = LocalizerStrings.LocalizeString("Inputs", "Inputs");
            this.outputsTextBlock.Text = LocalizerStrings.LocalizeString("Outputs", "Outputs");

            //  Update labels
            ArrayList channels = DSPDevice.GetInstance().Channels;
            // Assumes the device list holds at least eight Channel objects; fewer would throw
            // here.
            Channel ch0 = (Channel)channels[0];
            Channel ch1 = (Channel)channels[1];
            Channel ch2 = (Channel)channels[2];
            Channel ch3 = (Channel)channels[3];
            Channel ch4 = (Channel)channels[4];
            Channel ch5 = (Channel)channels[5];
            Channel ch6 = (Channel)channels[6];
            Channel ch7 = (Channel)channels[7];

            // An alias, when present, is shown unchanged; otherwise the zero-based tag becomes a
            // one-based name, so ChannelTag 2 shows "CH 3".
            this.outputCh0TextBlock.Content = (ch0.Alias != null) ? ch0.Alias : "CH " + (ch0.ChannelTag+1);
            this.outputCh1TextBlock.Content = (ch1.Alias != null) ? ch1.Alias : "CH " + (ch1.ChannelTag + 1);
            this.outputCh2TextBlock.Content = (ch2.Alias != null) ? ch2.Alias : "CH " + (ch2.ChannelTag + 1);
            this.outputCh3TextBlock.Content = (ch3.Alias != null) ? ch3.Alias : "CH " + (ch3.ChannelTag + 1);
            this.outputCh4TextBlock.Content = (ch4.Alias != null) ? ch4.Alias : "CH " + (ch4.ChannelTag + 1);
            this.outputCh5TextBlock.Content = (ch5.Alias != null) ? ch5.Alias : "CH " + (ch5.ChannelTag + 1);
            this.outputCh6TextBlock.Content = (ch6.Alias != null) ? ch6.Alias : "CH " + (ch6.ChannelTag + 1);
            this.outputCh7TextBlock.Content = (ch7.Alias != null) ? ch7.Alias : "CH " + (ch7.ChannelTag + 1);

        }

        private void initRoutingWeights()
        {
            // Tag holds output*10 + input, which RoutingWeight_valueChangeEvent decodes with / and
            // %; this works only while there are fewer than ten inputs.
            routingWeight0_0.Tag = 0;
            routingWeight0_1.Tag = 1;

            routingWeight1_0.Tag = 10;
            routingWeight1_1.Tag = 11;

            routingWeight2_0.Tag = 20;
            routingWeight2_1.Tag = 21;

            routingWeight3_0.Tag = 30;
            routingWeight3_1.Tag = 31;

            routingWeight4_0.Tag = 40;
            routingWeight4_1.Tag = 41;

            routingWeight5_0.Tag = 50;
            routingWeight5_1.Tag = 51;

            routingWeight6_0.Tag = 60;
            routingWeight6_1.Tag = 61;

            routingWeight7_0.Tag = 70;
            routingWeight7_1.Tag = 71;

            // Every control shares one handler, which tells them apart by the Tag set above.
            routingWeight0_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight0_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight1_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight1_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight2_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight2_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight3_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight3_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight4_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight4_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight5_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight5_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight6_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight6_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight7_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight7_1.valueChangeEvent += RoutingWeight_valueChangeEvent;

            //  Collection of routing weights objects
            ArrayList out1 = new ArrayList();
            out1.Add(routingWeight0_0);
            out1.Add(routingWeight0_1);
            ArrayList out2 = new ArrayList();
            out2.Add(routingWeight1_0);
            out2.Add(routingWeight1_1);
            ArrayList out3 = new ArrayList();
            out3.Add(routingWeight2_0);
            out3.Add(routingWeight2_1);
            ArrayList out4 = new ArrayList();
            out4.Add(routingWeight3_0);
            out4.Add(routingWeight3_1);
            ArrayList out5 = new ArrayList();
            out5.Add(routingWeight4_0);
            out5.Add(routingWeight4_1);
            ArrayList out6 = new ArrayList();
            out6.Add(routingWeight5_0);
            out6.Add(routingWeight5_1);
            ArrayList out7 = new ArrayList();
            out7.Add(routingWeight6_0);
            out7.Add(routingWeight6_1);
            ArrayList out8 = new ArrayList();
            out8.Add(routingWeight7_0);
            out8.Add(routingWeight7_1);
            // Added in output order 0 to 7, matching the row index used in updateRoutingWeight.
            this.routingWeights.Add(out1);
            this.routingWeights.Add(out2);
            this.routingWeights.Add(out3);
            this.routingWeights.Add(out4);
            this.routingWeights.Add(out5);
            this.routingWeights.Add(out6);
            this.routingWeights.Add(out7);
            this.routingWeights.Add(out8);

            //  Collection of totals labels
            this.totalsLists.Add(ch0TotalTextBlock);
            this.totalsLists.Add(ch1TotalTextBlock);
            this.totalsLists.Add(ch2TotalTextBlock);
            this.totalsLists.Add(ch3TotalTextBlock);
            this.totalsLists.Add(ch4TotalTextBlock);
            this.totalsLists.Add(ch5TotalTextBlock);
            this.totalsLists.Add(ch6TotalTextBlock);
            this.totalsLists.Add(ch7TotalTextBlock);
        }

        /// <summary>
        /// Reads the weights from InputsList[1], which must be a USBInput holding one list per
        /// output with one int per input. The loops index routingWeights and totalsLists with the
        /// device's counts, so the device must report at most eight outputs and at most two inputs
        /// per output.
        /// </summary>
        private void updateRoutingWeight()
        {
            USBInput usbInput = (USBInput)DSPDevice.GetInstance().InputsList[1];
            ArrayList weights = usbInput.Weights;
            for (int outi = 0; outi < weights.Count; outi++)
            {
                ArrayList out_weights = (ArrayList)weights[outi];
                int summ = Helper.summIntInArray(out_weights);
                // Headroom left before the output reaches 100; for weights 30 and 50 the sum is 80
                // and the headroom is 20.
                int inv_summ = 100 - summ;

                Label labelTotal = (Label)totalsLists[outi];
                labelTotal.Content = summ.ToString();

                //  Get outs  
                ArrayList outWeights = (ArrayList)routingWeights[outi];
                for (int ini = 0; ini < out_weights.Count; ini++)
                {
                    RoutingWeight currentWeight = (RoutingWeight)outWeights[ini];
                    int w = (int)out_weights[ini];
                    // Each control may grow only by the shared headroom: with 30 and 50 the limits
                    // become 50 and 70, so either one alone can bring the total to exactly 100.
                    // The limit is assigned before the weight so the new range is already set when
                    // the value arrives.
                    currentWeight.UpperLimit = w + inv_summ;
                    currentWeight.Weight = w;
                }
            }
        }

        /// <summary>
        /// Decodes the Tag: for 51 this gives output 5 and input 1. Only the device is told here;
        /// this panel's totals and limits change when the device raises an alpha change or preset
        /// load.
        /// </summary>
        private void RoutingWeight_valueChangeEvent(object sender)
        {
            RoutingWeight res = (RoutingWeight)sender;
            int outi = (int)res.Tag / 10;
            int ini = (int)res.Tag % 10;

            //  Send message to DSP
            DSPDevice.GetInstance().changeUSBInputRoutingChange(outi, ini, res.Weight);
        }

        #region Observer implementation

        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, System.Collections.Generic.Dictionary<string, object> accessoryData)
        {
            // Invoke runs the refresh on the control's UI thread and blocks the device's caller
            // until it has finished.
            System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal;
            switch (change)
            {
                //  Aplha change
                case TypeChangeEnum.TypeChangeEnum_AlphaChanged:
                    // After an alpha change, the weights, totals and limits are reloaded from the
                    // device.
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        this.updateRoutingWeight();
                    }));
                    break;
                //  Preset load
                case TypeChangeEnum.TypeChangeEnum_PresetLoad:
                    // A preset replaces every weight, so the whole grid is reloaded; labels and
                    // theme are not refreshed here.
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        this.updateRoutingWeight();
                    }));
                    break;
            }
        }

        #endregion
    }
}

/*
 * Shows and edits an eight-by-six grid of analog routing weights, with one row per output channel,
 * one column per analog input and a total label per row. The constructor tags and subscribes every
 * RoutingWeight cell, gathers the cells into per-row lists, then applies the theme, the labels and
 * the current weights read from the DSPDevice singleton. When a cell changes, its tag is decoded
 * into a row and a column, and that one weight is sent to the device. The grid is redrawn only
 * from device data, when the device reports a routing change or a restart. The device subscription
 * lasts from Loaded to Unloaded, and unloading also raises closingEvent.
 */
using DaldeLor;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Inputs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELTETO.Graphic.Panels
{
    public partial class AnalogInputRouting : UserControl
    {
        /// <summary>
        /// Raised from UserControl_Unloaded after the device subscription is removed; it stays
        /// silent when nothing is attached.
        /// </summary>
        public event AnalogInputRoutingPanelClosingEvent closingEvent;

        /// <summary>
        /// Eight ArrayLists in output order, each holding that row's six RoutingWeight cells in
        /// input order, so routingWeights[i][j] lines up with tag i*10+j and with the device's
        /// Weights[i][j].
        /// </summary>
        private ArrayList routingWeights = new ArrayList();
        /// <summary>
        /// The eight per-row total labels in output order; updateRoutingWeight writes into them by
        /// row index, and updateTheme recolours them.
        /// </summary>
        private ArrayList totalsLists = new ArrayList();

        public AnalogInputRouting()
        {
            InitializeComponent();

            // This must run first: updateTheme colours the labels in totalsLists, and
            // updateRoutingWeight indexes both lists, so with empty lists the totals stay
            // uncoloured and the weight refresh throws on its first row.
            initRoutingWeights();

            updateTheme();
            updateLabels();
            updateRoutingWeight();
        }

        #region работа с событиями
        /// <summary>
        /// Subscribing here and not in the constructor ties the device callback to the time the
        /// panel is actually in the visual tree.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler keeps the DSPDevice singleton from holding and calling a panel
            // that is no longer shown.
            DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
            if (closingEvent != null) closingEvent();
        }
        #endregion

        // обновление темы
        private void updateTheme()
        {
            // Only Theme.Day selects the day font colour; any other theme value gets the night
            // colour.
            Color color = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day ? 
                Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;

            routingTextBlock.Foreground = new SolidColorBrush(color);

            inputsTextBlock.Foreground = new SolidColorBrush(color);
            inputCh0TextBlock.Foreground = new SolidColorBrush(color);
            inputCh1TextBlock.Foreground = new SolidColorBrush(color);
            inputCh2TextBlock.Foreground = new SolidColorBrush(color);
            inputCh3TextBlock.Foreground = new SolidColorBrush(color);
            inputCh4TextBlock.Foreground = new SolidColorBrush(color);
            inputCh5TextBlock.Foreground = new SolidColorBrush(color);

            outputsTextBlock.Foreground = new SolidColorBrush(color);
            outputCh0TextBlock.Foreground = new SolidColorBrush(color);
            outputCh1TextBlock.Foreground = new SolidColorBrush(color);
            outputCh2TextBlock.Foreground = new SolidColorBrush(color);
            outputCh3TextBlock.Foreground = new SolidColorBrush(color);
            outputCh4TextBlock.Foreground = new SolidColorBrush(color);
            outputCh5TextBlock.Foreground = new SolidColorBrush(color);
            outputCh6TextBlock.Foreground = new SolidColorBrush(color);
            outputCh7TextBlock.Foreground = new SolidColorBrush(color);

            weghtTotalTextBlock.Foreground = new SolidColorBrush(color);

            // The image name is a fixed prefix plus the theme suffix from stringCurrentTheme plus
            // ".png", resolved relative to the application's resources.
            backgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/Resources/background_free" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            routingInputsBackgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/Resources/back_out_power_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));


            // totalsLists is already filled at this point because the constructor calls
            // initRoutingWeights before updateTheme.
            foreach (Label label in totalsLists)
                label.Foreground = new SolidColorBrush(color);
        }

        // обновление надписей
        private void updateLabels()
        {

            // Each fixed caption goes through LocalizerStrings, with the English text passed as
            // both arguments.
            routingTextBlock.Text = LocalizerStrings.LocalizeString("Analog routing", "Analog routing");

            weghtTotalTextBlock.Content = LocalizerStrings.LocalizeString("Total", "Total");

            inputsTextBlock.Text = LocalizerStrings.LocalizeString("Inputs", "Inputs");
            outputsTextBlock.Text = LocalizerStrings.LocalizeString("Outputs", "Outputs");

            // The code reads Channels[0] to Channels[7] directly, so the device must expose at
            // least eight channels, and each entry must be a Channel, or the cast throws.
            ArrayList outputAnalogChannels = DSPDevice.GetInstance().Channels;
            Channel channel0 = (Channel)outputAnalogChannels[0];
            Channel channel1 = (Channel)outputAnalogChannels[1];
            Channel channel2 = (Channel)outputAnalogChannels[2];
            Channel channel3 = (Channel)outputAnalogChannels[3];
            Channel channel4 = (Channel)outputAnalogChannels[4];
            Channel channel5 = (Channel)outputAnalogChannels[5];
            Channel channel6 = (Channel)outputAnalogChannels[6];
            Channel channel7 = (Channel)outputAnalogChannels[7];
            // A channel with a non-null Alias shows that alias; otherwise its zero-based
            // ChannelTag becomes a one-based label, so ChannelTag 0 shows "CH 1".
            outputCh0TextBlock.Content = channel0.Alias != null ? channel0.Alias : "CH " + (channel0.ChannelTag + 1);
            outputCh1TextBlock.Content = channel1.Alias != null ? channel1.Alias : "CH " + (channel1.ChannelTag + 1);
            outputCh2TextBlock.Content = channel2.Alias != null ? channel2.Alias : "CH " + (channel2.ChannelTag + 1);
            outputCh3TextBlock.Content = channel3.Alias != null ? channel3.Alias : "CH " + (channel3.ChannelTag + 1);
            outputCh4TextBlock.Content = channel4.Alias != null ? channel4.Alias : "CH " + (channel4.ChannelTag + 1);
            outputCh5TextBlock.Content = channel5.Alias != null ? channel5.Alias : "CH " + (channel5.ChannelTag + 1);
            outputCh6TextBlock.Content = channel6.Alias != null ? channel6.Alias : "CH " + (channel6.ChannelTag + 1);
            outputCh7TextBlock.Content = channel7.Alias != null ? channel7.Alias : "CH " + (channel7.ChannelTag + 1);
        }

        // инициализация
        private void initRoutingWeights()
        {
            // Each tag is the int row*10 + column, with row being the output (0 to 7) and column
            // the input (0 to 5). The leading zeros in 00 to 05 are plain decimal ints in C#, so
            // this row's tags are 0 to 5. The encoding only works while the column stays below
            // ten.
            routingWeight0_0.Tag = 00;
            routingWeight0_1.Tag = 01;
            routingWeight0_2.Tag = 02;
            routingWeight0_3.Tag = 03;
            routingWeight0_4.Tag = 04;
            routingWeight0_5.Tag = 05;
         
            routingWeight1_0.Tag = 10;
            routingWeight1_1.Tag = 11;
            routingWeight1_2.Tag = 12;
            routingWeight1_3.Tag = 13;
            routingWeight1_4.Tag = 14;
            routingWeight1_5.Tag = 15;

            routingWeight2_0.Tag = 20;
            routingWeight2_1.Tag = 21;
            routingWeight2_2.Tag = 22;
            routingWeight2_3.Tag = 23;
            routingWeight2_4.Tag = 24;
            routingWeight2_5.Tag = 25;

            routingWeight3_0.Tag = 30;
            routingWeight3_1.Tag = 31;
            routingWeight3_2.Tag = 32;
            routingWeight3_3.Tag = 33;
            routingWeight3_4.Tag = 34;
            routingWeight3_5.Tag = 35;

            routingWeight4_0.Tag = 40;
            routingWeight4_1.Tag = 41;
            routingWeight4_2.Tag = 42;
            routingWeight4_3.Tag = 43;
            routingWeight4_4.Tag = 44;
            routingWeight4_5.Tag = 45;

            routingWeight5_0.Tag = 50;
            routingWeight5_1.Tag = 51;
            routingWeight5_2.Tag = 52;
            routingWeight5_3.Tag = 53;
            routingWeight5_4.Tag = 54;
            routingWeight5_5.Tag = 55;


            routingWeight6_0.Tag = 60;
            routingWeight6_1.Tag = 61;
            routingWeight6_2.Tag = 62;
            routingWeight6_3.Tag = 63;
            routingWeight6_4.Tag = 64;
            routingWeight6_5.Tag = 65;

            routingWeight7_0.Tag = 70;
            routingWeight7_1.Tag = 71;
            routingWeight7_2.Tag = 72;
            routingWeight7_3.Tag = 73;
            routingWeight7_4.Tag = 74;
            routingWeight7_5.Tag = 75;

            // подписка на изменение значения
            routingWeight0_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight0_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight0_2.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight0_3.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight0_4.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight0_5.valueChangeEvent += RoutingWeight_valueChangeEvent;

            routingWeight1_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight1_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight1_2.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight1_3.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight1_4.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight1_5.valueChangeEvent += RoutingWeight_valueChangeEvent;

            routingWeight2_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight2_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight2_2.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight2_3.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight2_4.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight2_5.valueChangeEvent += RoutingWeight_valueChangeEvent;

            routingWeight3_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight3_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight3_2.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight3_3.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight3_4.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight3_5.valueChangeEvent += RoutingWeight_valueChangeEvent;

            routingWeight4_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight4_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight4_2.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight4_3.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight4_4.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight4_5.valueChangeEvent += RoutingWeight_valueChangeEvent;

            routingWeight5_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight5_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight5_2.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight5_3.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight5_4.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight5_5.valueChangeEvent += RoutingWeight_valueChangeEvent;

            routingWeight6_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight6_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight6_2.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight6_3.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight6_4.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight6_5.valueChangeEvent += RoutingWeight_valueChangeEvent;

            routingWeight7_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight7_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight7_2.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight7_3.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight7_4.valueChangeEvent += RoutingWeight_valueChangeEvent;
            routingWeight7_5.valueChangeEvent += RoutingWeight_valueChangeEvent;

            // добавление контроллеров в список для обновления
            ArrayList ch0 = new ArrayList();
            ch0.Add(routingWeight0_0);
            ch0.Add(routingWeight0_1);
            ch0.Add(routingWeight0_2);
            ch0.Add(routingWeight0_3);
            ch0.Add(routingWeight0_4);
            ch0.Add(routingWeight0_5);

            ArrayList ch1 = new ArrayList();
            ch1.Add(routingWeight1_0);
            ch1.Add(routingWeight1_1);
            ch1.Add(routingWeight1_2);
            ch1.Add(routingWeight1_3);
            ch1.Add(routingWeight1_4);
            ch1.Add(routingWeight1_5);

            ArrayList ch2 = new ArrayList();
            ch2.Add(routingWeight2_0);
            ch2.Add(routingWeight2_1);
            ch2.Add(routingWeight2_2);
            ch2.Add(routingWeight2_3);
            ch2.Add(routingWeight2_4);
            ch2.Add(routingWeight2_5);

            ArrayList ch3 = new ArrayList();
            ch3.Add(routingWeight3_0);
            ch3.Add(routingWeight3_1);
            ch3.Add(routingWeight3_2);
            ch3.Add(routingWeight3_3);
            ch3.Add(routingWeight3_4);
            ch3.Add(routingWeight3_5);

            ArrayList ch4 = new ArrayList();
            ch4.Add(routingWeight4_0);
            ch4.Add(routingWeight4_1);
            ch4.Add(routingWeight4_2);
            ch4.Add(routingWeight4_3);
            ch4.Add(routingWeight4_4);
            ch4.Add(routingWeight4_5);

            ArrayList ch5 = new ArrayList();
            ch5.Add(routingWeight5_0);
            ch5.Add(routingWeight5_1);
            ch5.Add(routingWeight5_2);
            ch5.Add(routingWeight5_3);
            ch5.Add(routingWeight5_4);
            ch5.Add(routingWeight5_5);

            ArrayList ch6 = new ArrayList();
            ch6.Add(routingWeight6_0);
            ch6.Add(routingWeight6_1);
            ch6.Add(routingWeight6_2);
            ch6.Add(routingWeight6_3);
            ch6.Add(routingWeight6_4);
            ch6.Add(routingWeight6_5);

            ArrayList ch7 = new ArrayList();
            ch7.Add(routingWeight7_0);
            ch7.Add(routingWeight7_1);
            ch7.Add(routingWeight7_2);
            ch7.Add(routingWeight7_3);
            ch7.Add(routingWeight7_4);
            ch7.Add(routingWeight7_5);

            // The order of these Adds defines the row index used by updateRoutingWeight, so it has
            // to follow the output order of both the tags and the device's weight rows.
            routingWeights.Add(ch0);
            routingWeights.Add(ch1);
            routingWeights.Add(ch2);
            routingWeights.Add(ch3);
            routingWeights.Add(ch4);
            routingWeights.Add(ch5);
            routingWeights.Add(ch6);
            routingWeights.Add(ch7);

            // Same row order as routingWeights, so totalsLists[i] is the total for row i.
            totalsLists.Add(ch0TotalTextBlock);
            totalsLists.Add(ch1TotalTextBlock);
            totalsLists.Add(ch2TotalTextBlock);
            totalsLists.Add(ch3TotalTextBlock);
            totalsLists.Add(ch4TotalTextBlock);
            totalsLists.Add(ch5TotalTextBlock);
            totalsLists.Add(ch6TotalTextBlock);
            totalsLists.Add(ch7TotalTextBlock);
        }

        // обновление весов
        private void updateRoutingWeight()
        {
            // Only the first entry of InputsList is read; its Weights is taken to be an ArrayList
            // of per-output ArrayLists of boxed ints.
            AnalogInput inputChannel = (AnalogInput) DSPDevice.GetInstance().InputsList[0];
            ArrayList weigts = inputChannel.Weights;
            // The loop bounds come from the device data, not from the panel. More than eight rows
            // or more than six values per row would index past routingWeights or totalsLists and
            // throw.
            for (int i = 0; i < weigts.Count; i++)
            {
                ArrayList rowWeights = (ArrayList)weigts[i];
                // Whatever Helper.summIntInArray returns for the row is both shown as the row
                // total and used to work out the unused headroom below.
                int totalWeight = Helper.summIntInArray(rowWeights);
                // The headroom is negative if the device already reports more than 100 for the
                // row, and every limit in that row then drops below its cell's current weight.
                int differenceFrom100 = 100 - totalWeight;

                Label label = (Label) totalsLists[i];
                label.Content = totalWeight.ToString();

                ArrayList controllersWeights = (ArrayList)routingWeights[i];
                for (int j = 0; j < rowWeights.Count; j++)
                {
                    RoutingWeight controller = (RoutingWeight)controllersWeights[j];
                    int weght = (int)rowWeights[j];

                    // Each cell may rise by the row's unused headroom. For a row of 30, 20, 0, 0,
                    // 0, 0 the total is 50 and the headroom is 50, so the limits become 80, 70,
                    // 50, 50, 50, 50. Raising any one cell to its limit brings the row to exactly
                    // 100.
                    controller.UpperLimit = (weght + differenceFrom100);
                    controller.Weight = weght;
                }
            }
        }

        // изменение веса
        private void RoutingWeight_valueChangeEvent(object sender)
        {
            // Every cell shares this handler, so the tag set in initRoutingWeights is the only
            // thing that tells which cell fired.
            RoutingWeight controller = (RoutingWeight)sender;
            // The tag is a boxed int, so the cast unboxes it. Tag 73 gives i = 7 (output row) and
            // j = 3 (input column).
            int i = (int)controller.Tag / 10;
            int j = (int)controller.Tag % 10;

            // Only the single changed weight is sent. The totals and the other cells' limits are
            // not recomputed here; in this panel they change only when updateRoutingWeight runs
            // after a device notification.
            DSPDevice.GetInstance().changeAnalogInputRoutingChange(i, j, controller.Weight);
        }

        // изменение данных
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal;
            // A routing change and a device restart both reload the whole grid from the device;
            // every other change type is ignored by this panel.
            switch (change)
            {
                case TypeChangeEnum.ANALOG_INPUT_ROUTING:
                    // Dispatcher.Invoke runs the refresh on the panel's UI thread and waits for it
                    // to finish, so the controls are touched correctly whichever thread raises
                    // changeEvent.
                    this.Dispatcher.Invoke(priority, new Action(() => { updateRoutingWeight(); }));
                    break;
                case TypeChangeEnum.DEVICE_DID_RESTART:
                    this.Dispatcher.Invoke(priority, new Action(() => { updateRoutingWeight(); }));
                    break;
            }
        }
    }
}

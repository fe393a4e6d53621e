/*
 * Lets the user edit the device's automatic power-on and power-off settings and send them on
 * Apply. On load it subscribes to the device's change event, fills the five selectors, and copies
 * the device's current values into five pending fields. Each selector handler changes one pending
 * field and calls updateAutoremoteData, which redraws the selectors from those fields and enables
 * Apply only while they differ from what DSPDevice reports. Apply sends the pending fields as one
 * dictionary to enableAutoremote. When the device then raises AutoremoteEnable, the fields are
 * reloaded from it, and unloading detaches the handler and raises closingEvent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;

using DaldeLor;
using DaldeLor.Logic;
using DaldeLor.Help;

namespace ELTETO.Graphic.Panels
{

    /// <summary>
    /// Логика взаимодействия для AutoremotePanel.xaml
    /// </summary>
    public partial class AutoremotePanel : UserControl
    {
        #region Variables

        /// <summary>
        /// These five fields hold the pending, not yet applied values; they start as copies of the
        /// device values and are compared with DSPDevice.AutoremoteData on every refresh to decide
        /// whether Apply is enabled.
        /// </summary>
        private int                                         dspOnThreshold;                 // Объявление пременной DSP on-поля Threshold
        private int                                         dspOnTime;                      // Объявление пременной DSP on-поля Time
        private int                                         dspOffThreshold;                // Объявление пременной DSP off-поля Threshold
        private int                                         dspOffTime;                     // Объявление пременной DSP off-поля Time
        /// <summary>
        /// The status selector index and this enum are converted both ways by plain casts, so the
        /// enum order must match the item order OFF, AC detection, DC detection added in
        /// UserControl_Loaded.
        /// </summary>
        private DSPDeviceAutoremote                         dspAutoremoteActive;            // Объявление пременной DSP поля статуса

        #endregion

        #region Events

        /// <summary>
        /// Raised from UserControl_Unloaded after the device handler has been detached; the raise
        /// checks for null, so having no subscriber is fine.
        /// </summary>
        public event AutoremotePanelClosingEvent            closingEvent;

        #endregion

        // Создание List-а для записи и сравнения значений DSP полей
        private List<int> thresholdItems = new List<int>();
        /// <summary>
        /// Filled by initAutoremoteData with the raw times 1 to 5, and thresholdItems with 30 to 80
        /// in steps of 10; each list backs both its on and off selectors, so a selector index maps
        /// straight to the list element at that position.
        /// </summary>
        private List<int> timeItems = new List<int>();

        public AutoremotePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters here: items and handlers are set up before initAutoremoteData runs,
        /// because its call to updateAutoremoteData writes SelectedIndex on the already populated
        /// selectors.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(DSPDevice_changeEvent);    // Подключение обработчика события на изменение определенных полей в устройстве

            updateTheme();      // Обновление темы в Autoremote панели
            updateLabels();     // Обновление текстовых бирдок (status, on time, on threshold, off time, off threshold)

            #region Initialization
            
            // The item order fixes the index that is cast to DSPDeviceAutoremote: 0 is OFF, 1 is
            // AC detection, 2 is DC detection.
            if (thresholdItems.Count == 0)
            {
                switchStatusButton.addItem("OFF");
                switchStatusButton.addItem(LocalizerStrings.LocalizeString("AC detection", "AC detection"));
                switchStatusButton.addItem(LocalizerStrings.LocalizeString("DC detection", "DC detection"));
                // SwitchStatusButton_enableItemEvent is asked per item and returns false only for
                // index 2 (DC detection) when the device type is DSP_plus_relay and
                // Connection.Connector reports a connection; every other case returns true.
                switchStatusButton.enableItemEvent += SwitchStatusButton_enableItemEvent;
                switchStatusButton.selectionEvent += SwitchStatusButton_selectionEvent;

                // Both time selectors share one handler and both threshold selectors share another;
                // the handlers tell them apart by comparing source with the named buttons.
                switchOnTimeButton.selectionEvent += SwitchTimeButton_selectionEvent;
                switchOffTimeButton.selectionEvent += SwitchTimeButton_selectionEvent;
                switchOnThresholdButton.selectionEvent += SwitchThresholdButton_selectionEvent;
                switchOffThresholdButton.selectionEvent += SwitchThresholdButton_selectionEvent;

                applyButton.clickEvent += ApplyButton_clickEvent;

                switchStatusButton.TitleSelectable = false;
                switchOnTimeButton.TitleSelectable = false;
                switchOffTimeButton.TitleSelectable = false;
                switchOnThresholdButton.TitleSelectable = false;
                switchOffThresholdButton.TitleSelectable = false;
            }

            #endregion

            initAutoremoteData();   // Первоначальная инициализация Autoremote полей
        }

        // Обработчик ивента на выбор в SwitchStatusButton элемента с индексом index 
        private bool SwitchStatusButton_enableItemEvent(SelectorButton source, int index)
        {
            // Если устройство DSP + relay, оно подключено и выбран DC detection (третий номер итема), возвращает false, иначе true
            if(DSPDevice.GetInstance().DeviceType == DSPDeviceEnum.DSP_plus_relay && DaldeLor.Logic.Connection.Connector.Connected() && index == 2)
                return false; else return true;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removal works with a fresh delegate instance because delegates to the same method on
            // the same object compare equal; without it the singleton device would keep calling
            // into this unloaded panel.
            DSPDevice.GetInstance().changeEvent -= new DSPDevicetDataDidChange(DSPDevice_changeEvent);   // Отключение обработчика события на изменение определенных полей в устройстве

            if (closingEvent != null) closingEvent();
        }

        // Инициализация Autoremote полей
        private void initAutoremoteData()
        {
            // Builds the threshold list 30, 40, 50, 60, 70, 80 and the time list 1, 2, 3, 4, 5,
            // then adds one item per value to each selector in list order, so selector index i
            // always stands for list element i.
            if (thresholdItems.Count == 0)
            {
                for (int i = 30; i <= 80; i += 10)
                {
                    thresholdItems.Add(i);
                }

                for (int j = 1; j <= 5; j++)
                {
                    timeItems.Add(j);
                }

                foreach (int item in thresholdItems)
                {
                    // The on and off selectors show different text for the same raw value; for 50 the
                    // on selector shows 0.125-1.4 V and the off selector 60-450 mV.
                    switchOnThresholdButton.addItem(getOnItemStringValue(item));
                    switchOffThresholdButton.addItem(getOffItemStringValue(item));
                }

                foreach (int item in timeItems)
                {
                    // The on delay is labelled in seconds and the off delay in minutes, but both store
                    // the same raw numbers 1 to 5.
                    switchOnTimeButton.addItem(item + " s");
                    switchOffTimeButton.addItem(item + " min");
                }
            }

            DSPDevice device = DSPDevice.GetInstance();

            // The indexer throws KeyNotFoundException if AutoremoteData lacks any of the four
            // keys. Right after this copy the fields equal the device values, so the first
            // updateAutoremoteData leaves Apply disabled.
            Dictionary<string, int> data = device.AutoremoteData;

            // Значения полей устройства присваивание значениям переменных
            dspOnThreshold = data["kDSPAutoremoteOnMinThreshold"];
            dspOffThreshold = data["kDSPAutoremoteOffMinThreshold"];
            dspOnTime = data["kDSPAutoremoteOnMinTime"];
            dspOffTime = data["kDSPAutoremoteOffMinTime"];
            dspAutoremoteActive = device.AutoremoteActive;

            updateAutoremoteData();  // Обновление Autoremote полей (Status, OnTime, OnThreshold, OffTime, OffThreshold кнопки и выдачи данных, лэйблы)
        }

        // Обновление темы в Autoremote панели
        private void updateTheme()
        {
            // Font colour and both background images follow the theme current at load time; each
            // image path is a base name followed by the string from stringCurrentTheme.
            Color fontColor = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day ? Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;

            autoremoteTextBlock.Foreground = new SolidColorBrush(fontColor);
            stateLabel.Foreground = new SolidColorBrush(fontColor);
            onTimeLabel.Foreground = new SolidColorBrush(fontColor);
            onThresholdLabel.Foreground = new SolidColorBrush(fontColor);
            offTimeLabel.Foreground = new SolidColorBrush(fontColor);
            offThresholdLabel.Foreground = new SolidColorBrush(fontColor);

            string theme = ThemeMonitor.GetInstance().stringCurrentTheme();

            backgroundImage.Source = new BitmapImage(new Uri("/Resources/background_free" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            autoremoteBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_5_row_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
        }

        // Обновление текстовых бирдок (status, on time, on threshold, off time, off threshold)
        private void updateLabels()
        {
            // Each text is looked up through LocalizerStrings with the same English text given as
            // both arguments.
            autoremoteTextBlock.Text = LocalizerStrings.LocalizeString("Autoremote", "Autoremote");

            stateLabel.Content = LocalizerStrings.LocalizeString("Status", "Status");
            onTimeLabel.Content = LocalizerStrings.LocalizeString("Time ON", "Time ON");
            onThresholdLabel.Content = LocalizerStrings.LocalizeString("Threshold ON", "Threshold ON");
            offTimeLabel.Content = LocalizerStrings.LocalizeString("Time OFF", "Time OFF");
            offThresholdLabel.Content = LocalizerStrings.LocalizeString("Threshold OFF", "Threshold OFF");

            applyButton.Title = LocalizerStrings.LocalizeString("Apply", "Apply");
        }

        // Обновление Autoremote полей (Status, OnTime, OnThreshold, OffTime, OffThreshold кнопки и выдачи данных, лэйблы)
        private void updateAutoremoteData()
        {
            // The comparison is redone on every call, so Apply tracks the current difference.
            // Example: the device on time is 2 and the user picks index 3, so dspOnTime becomes 4
            // and Apply turns NotSelected; picking index 1 again restores 2 and Apply goes back to
            // Disabled.
            DSPDevice device = DSPDevice.GetInstance();

            Dictionary<string, int> data = device.AutoremoteData;

            // Если значения полей устройства не совпадают со значениями переменных или enable у переменной не совпадает с enable у устройства, то кнопка Apply становится активной
            if (dspOnThreshold != data["kDSPAutoremoteOnMinThreshold"] || dspOffThreshold != data["kDSPAutoremoteOffMinThreshold"] || dspOnTime != data["kDSPAutoremoteOnMinTime"] || dspOffTime != data["kDSPAutoremoteOffMinTime"] || dspAutoremoteActive != device.AutoremoteActive)
            {
                applyButton.State = ButtonState.NotSelected;     // Apply активен
            }
            else
            {
                applyButton.State = ButtonState.Disabled;        // Apply неактивен
            }

            switchStatusButton.SelectedIndex = (int)dspAutoremoteActive;                         // Активность кнопки Status зависит от значения переменной
            // The four value selectors are enabled only when the pending status equals
            // DSPDeviceAutoremote.MainInput; for any other status their selections are left
            // untouched.
            switchOnTimeButton.Enabled = dspAutoremoteActive == DSPDeviceAutoremote.MainInput;   // Активность кнопеи OnTime зависит от значения переменной
            switchOnThresholdButton.Enabled = dspAutoremoteActive == DSPDeviceAutoremote.MainInput;     // Активность кнопки OnThreshold зависит от значения переменной
            switchOffTimeButton.Enabled = dspAutoremoteActive == DSPDeviceAutoremote.MainInput;         // Активность кнопки OffTime зависит от значения переменной
            switchOffThresholdButton.Enabled = dspAutoremoteActive == DSPDeviceAutoremote.MainInput;     // Активность кнопки OffThreshold зависит от значения переменной

            if (dspAutoremoteActive == DSPDeviceAutoremote.MainInput)   // В случае включенной кнопки 
            {
                // IndexOf returns -1 when the device reports a value that is not in the lists, and
                // that -1 is passed to SelectedIndex unchanged.
                int indexOnThreshold = thresholdItems.IndexOf(dspOnThreshold);       // Индекс порога включения в списке порогов
                int indexOffThreshold = thresholdItems.IndexOf(dspOffThreshold);     // Индекс порога выключения в списке порогов
                int indexOnTime = timeItems.IndexOf(dspOnTime);                      // Индекс времени включения в списке времён
                int indexOffTime = timeItems.IndexOf(dspOffTime);                    // Индекс времени выключения в списке времён

                // Установка выбранных индексов в кнопках
                switchOnThresholdButton.SelectedIndex = indexOnThreshold;
                switchOffThresholdButton.SelectedIndex = indexOffThreshold;
                switchOnTimeButton.SelectedIndex = indexOnTime;
                switchOffTimeButton.SelectedIndex = indexOffTime;
            }
        }
        
        // Get-строки для On-полей
        private string getOnItemStringValue(int value)
        {
            // Maps a raw threshold value to the text shown in the on-threshold selector; any value
            // other than 30 to 80 in steps of 10 yields N/A.
            switch (value)
            {
                case 30:
                    return "0.38-4.4 V";
                case 40:
                    return "0.215-2.5 V";
                case 50:
                    return "0.125-1.4 V";
                case 60:
                    return "0.085-1.0 V";
                case 70:
                    return "35-400 mV";
                case 80:
                    return "20-230 mV";
                default:
                    return "N/A";
            }
        }
        // Get-строки для Off-полей
        private string getOffItemStringValue(int value)
        {
            // Same mapping for the off-threshold selector, with its own text per value and N/A for
            // anything else.
            switch (value)
            {
                case 30:
                    return "0.19-1.6 V";
                case 40:
                    return "110-850 mV";
                case 50:
                    return "60-450 mV";
                case 60:
                    return "40-300 mV";
                case 70:
                    return "17-140 mV";
                case 80:
                    return "10-70 mV";
                default:
                    return "N/A";
            }
        }

        // Обработчик событий на выбор значений в кнопках Threshold
        private void SwitchThresholdButton_selectionEvent(SelectorButton source, int index)
        {
            // index comes from the selector and is used directly on thresholdItems, which holds
            // because the items were added in list order; an index outside 0 to 5 would throw
            // ArgumentOutOfRangeException.
            if (source == switchOnThresholdButton) dspOnThreshold = thresholdItems[index];
            if (source == switchOffThresholdButton) dspOffThreshold = thresholdItems[index];

            updateAutoremoteData();     // Обновление Autoremote полей (Status, OnTime, OnThreshold, OffTime, OffThreshold кнопки и выдачи данных, лэйблы)
        }

        // Обработчик событий на выбор значений в кнопках Time
        private void SwitchTimeButton_selectionEvent(SelectorButton source, int index)
        {
            // Same index-to-value mapping on timeItems; for example index 4 gives 5, shown as 5 s
            // or 5 min.
            if (source == switchOnTimeButton) dspOnTime = timeItems[index];
            if (source == switchOffTimeButton) dspOffTime = timeItems[index];

            updateAutoremoteData();     // Обновление Autoremote полей (Status, OnTime, OnThreshold, OffTime, OffThreshold кнопки и выдачи данных, лэйблы)
        }

        // Обработчик ивента на выбор в SwitchStatusButton 
        private void SwitchStatusButton_selectionEvent(SelectorButton source, int index)
        {
            // Re-running updateAutoremoteData after a status change also enables or disables the
            // four value selectors.
            dspAutoremoteActive = (DSPDeviceAutoremote)index;   // Присваивание переменой Status значения выбранного элемента

            updateAutoremoteData();         // Обновление Autoremote полей (Status, OnTime, OnThreshold, OffTime, OffThreshold кнопки и выдачи данных, лэйблы)
        }

        #region Handling

        // Обработчик для кнопки Apply
        private void ApplyButton_clickEvent(BasicButton sender)
        {
            // Формирование dictionary для передачи в устройство
            Dictionary<string, int> dataForSet = new Dictionary<string, int>();

            // Добавление полей
            dataForSet.Add("kDSPAutoremoteEnabled", (int)dspAutoremoteActive);
            // All five values are sent together, the thresholds and times included even when the
            // status is not MainInput; the status goes as its integer under kDSPAutoremoteEnabled.
            dataForSet.Add("kDSPAutoremoteOnMinThreshold", dspOnThreshold);
            dataForSet.Add("kDSPAutoremoteOffMinThreshold", dspOffThreshold);
            dataForSet.Add("kDSPAutoremoteOnMinTime", dspOnTime);
            dataForSet.Add("kDSPAutoremoteOffMinTime", dspOffTime);

            // Nothing here touches the pending fields or Apply; Apply stays enabled until the
            // device raises AutoremoteEnable and DSPDevice_changeEvent reloads matching values.
            DSPDevice.GetInstance().enableAutoremote(dataForSet);
        }
        #endregion

        #region Change

        // Обработчик ивентов на изменения в девайсе
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            // Only AutoremoteEnable is handled and every other change type is ignored.
            // Dispatcher.Invoke runs the reload synchronously on the panel's dispatcher thread, so
            // fields and controls are touched there whatever thread raises the event, and the
            // raising thread waits until the refresh is done.
            DispatcherPriority priority = DispatcherPriority.Normal;

            switch (change)
            {
                case TypeChangeEnum.AutoremoteEnable:

                    Dispatcher.Invoke(priority, new Action(() =>
                    {
                        DSPDevice device = DSPDevice.GetInstance();

                        Dictionary<string, int> data = device.AutoremoteData;

                        // Reloading overwrites any edits the user had not yet applied.
                        dspOnThreshold = data["kDSPAutoremoteOnMinThreshold"];
                        dspOffThreshold = data["kDSPAutoremoteOffMinThreshold"];
                        dspOnTime = data["kDSPAutoremoteOnMinTime"];
                        dspOffTime = data["kDSPAutoremoteOffMinTime"];
                        dspAutoremoteActive = device.AutoremoteActive;

                        updateAutoremoteData();
                    }
                    ));

                    break;

                default:

                    break;
            }
        }

        #endregion
    }
}

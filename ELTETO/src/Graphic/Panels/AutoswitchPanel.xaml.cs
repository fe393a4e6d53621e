/*
 * Lets the user edit the device's automatic input switching: an on/off status and a delay picked
 * from seven fixed times. On load it subscribes to the device change event, fills both selectors
 * and copies the device values into onTime and dspAutoSwitchActive. The selector handlers change
 * those pending fields and call updateAutoswitchData, which redraws the selectors and enables
 * Apply only while the pending values differ from DSPDevice. Apply sends both values to
 * enableAutoswitch, and an AutoswitchEnable change reloads them from the device.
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
    /// Логика взаимодействия для AutoswitchPanel.xaml
    /// </summary>
    public partial class AutoswitchPanel : UserControl
    {
        #region Variables

        private int                                         onTime;                         // Объявление пременной DSP поля Time
        /// <summary>
        /// Status items are OFF then ON, so index 0 and 1 are cast straight to this enum and back;
        /// any value above zero counts as on.
        /// </summary>
        private DSPDeviceAutoremote                         dspAutoSwitchActive;            // Объявление пременной DSP поля статуса
        /// <summary>
        /// Holds 2, 5, 10, 15, 30, 45 and 60 once initAutoswitchData runs; selector index i maps to
        /// element i.
        /// </summary>
        private List<int>                                   timeItems = new List<int>();    // Создание List-а для записи и сравнения значений DSP полей

        #endregion

        public AutoswitchPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selectors are filled and handlers attached before initAutoswitchData, so its
        /// SelectedIndex writes land on populated selectors.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(DSPDevice_changeEvent);  // Подключение обработчика события на изменение определенных полей в устройстве

            updateTheme();
            updateLabels();

            #region Initialization

            if (timeItems.Count == 0)
            {
                switchStatusButton.addItem("OFF");
                switchStatusButton.addItem("ON");
                switchStatusButton.selectionEvent += SwitchStatusButton_selectionEvent;

                switctimeButton.selectionEvent += SwitchTimeButton_selectionEvent;

                applyButton.clickEvent += ApplyButton_clickEvent;

                switctimeButton.TitleSelectable = false;
                switchStatusButton.TitleSelectable = false;
            }

            #endregion

            initAutoswitchData();   // Первоначальная инициализация полей
        }
        
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only detaches the device handler; this panel raises no event of its own on unload.
            DSPDevice.GetInstance().changeEvent -= new DSPDevicetDataDidChange(DSPDevice_changeEvent);  // Отключение обработчика события на изменение определенных полей в устройстве
        }

        // Инициализация полей
        private void initAutoswitchData()
        {
            // Example: index 3 in the time selector maps to 15, shown as 15 s.
            if (timeItems.Count == 0)
            {
                timeItems.Add(2);  timeItems.Add(5);  timeItems.Add(10);  timeItems.Add(15);  timeItems.Add(30);  timeItems.Add(45);  timeItems.Add(60);

                foreach (int item in timeItems)
                {
                    switctimeButton.addItem(item+ " s");
                }
            }

            DSPDevice device = DSPDevice.GetInstance();

            Dictionary<string, int> data = device.AutoswitchData;

            // Значения полей устройства присваивание значениям переменных
            onTime = data["kDSPAutoswitchTime"];
            // The indexer throws KeyNotFoundException if AutoswitchData lacks kDSPAutoswitchTime;
            // right after this copy the fields equal the device, so Apply starts disabled.
            dspAutoSwitchActive = device.AutoswitchActive;

            updateAutoswitchData();  // Обновление Autoswitch полей (Status, OnTime кнопки и выдачи данных, лэйблы)
        }

        // Обновление темы в Autoswitch панели
        private void updateTheme()
        {
            // Colour and images follow the theme current at load time, the image path being a base
            // name plus the string from stringCurrentTheme.
            Color fontColor = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day ? Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;

            autoremoteTextBlock.Foreground = new SolidColorBrush(fontColor);
            stateLabel.Foreground = new SolidColorBrush(fontColor);
            onTimeLabel.Foreground = new SolidColorBrush(fontColor);

            string theme = ThemeMonitor.GetInstance().stringCurrentTheme();

            backgroundImage.Source = new BitmapImage(new Uri("/Resources/background_free" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            autoremoteBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_5_row_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
        }

        // Обновление текстовых бирдок (status, on time)
        private void updateLabels()
        {
            autoremoteTextBlock.Text = LocalizerStrings.LocalizeString("Autoswitch", "Autoswitch");

            stateLabel.Content = LocalizerStrings.LocalizeString("Status", "Status");
            onTimeLabel.Content = LocalizerStrings.LocalizeString("Zero bit time", "Zero bit time");

            applyButton.Title = LocalizerStrings.LocalizeString("Apply", "Apply");
        }

        // Обновление Autoswitch полей (Status, OnTime кнопки и выдачи данных, лэйблы)
        private void updateAutoswitchData()
        {
            // A time difference counts only while the pending status is on, so with status OFF a
            // differing time never enables Apply; a status difference always does. Example: device
            // ON with 10 and the user picks index 4, so onTime becomes 30 and Apply is enabled.
            DSPDevice device = DSPDevice.GetInstance();

            Dictionary<string, int> data = device.AutoswitchData;

            // Если при включенном статусе время не совпадает со значением устройства или enable у переменной не совпадает с enable у устройства, то кнопка Apply становится активной
            if ((onTime != data["kDSPAutoswitchTime"] && (int)dspAutoSwitchActive > 0) || dspAutoSwitchActive != device.AutoswitchActive)
            {
                applyButton.State = ButtonState.NotSelected;     // Apply активен
            }
            else
            {
                applyButton.State = ButtonState.Disabled;        // Apply неактивен
            }

            switchStatusButton.SelectedIndex = (int)dspAutoSwitchActive;    // Активность кнопки Status зависит от значения переменной
            // IndexOf gives -1 when the device time is not one of the seven values, and that -1
            // goes to SelectedIndex as is.
            switctimeButton.SelectedIndex = timeItems.IndexOf(onTime);      // Присваивание индекса в Time специально созданной локальной переменной
            // While the status is OFF the time selector is disabled but still shows the pending
            // time.
            switctimeButton.Enabled = (int)dspAutoSwitchActive > 0;         // Активность кнопки OnTime зависит от значения переменной
        }

        // Обработчик событий на выбор значений в кнопках Time
        private void SwitchTimeButton_selectionEvent(SelectorButton source, int index)
        {
            // An index outside 0 to 6 would throw ArgumentOutOfRangeException from the list
            // indexer.
            onTime = timeItems[index];

            updateAutoswitchData();     // Обновление Autoswitch полей (Status, OnTime кнопки и выдачи данных, лэйблы)
        }

        // Обработчик ивента на выбор в SwitchStatusButton
        private void SwitchStatusButton_selectionEvent(SelectorButton source, int index)
        {
            dspAutoSwitchActive = (DSPDeviceAutoremote)index;   // Присваивание переменой Status значения выбранного элемента

            updateAutoswitchData();         // Обновление Autoswitch полей (Status, OnTime кнопки и выдачи данных, лэйблы)
        }

        #region Handling

        // Обработчик для кнопки Apply
        private void ApplyButton_clickEvent(BasicButton sender)
        {
            // Формирование dictionary для передачи в устройство
            Dictionary<string, int> dataForSet = new Dictionary<string, int>();

            // Добавление полей
            dataForSet.Add("kDSPAutoremoteEnabled", (int)dspAutoSwitchActive);
            // The time is sent even when the status is OFF.
            dataForSet.Add("kDSPAutoswitchTime", onTime);

            DSPDevice.GetInstance().enableAutoswitch(dataForSet);
        }

        #endregion

        #region Change

        // Обработчик ивентов на изменения в девайсе
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            // Only AutoswitchEnable is handled. Dispatcher.Invoke runs the reload synchronously on
            // the panel's dispatcher thread, overwriting unapplied edits; since the fields then
            // equal the device, Apply turns disabled.
            DispatcherPriority priority = DispatcherPriority.Normal;

            switch (change)
            {
                case TypeChangeEnum.AutoswitchEnable:

                    Dispatcher.Invoke(priority, new Action(() =>
                    {
                        DSPDevice device = DSPDevice.GetInstance();

                        Dictionary<string, int> data = device.AutoswitchData;

                        onTime = data["kDSPAutoswitchTime"];
                        dspAutoSwitchActive = device.AutoswitchActive;

                        updateAutoswitchData();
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

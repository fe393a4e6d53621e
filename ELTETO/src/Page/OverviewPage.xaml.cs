/*
 * Fills eight channel labels and eight mode selectors, restores each selector's saved mode, and
 * draws one response series per chosen channel on a chart hosted through WindowsFormsHost. The
 * constructor builds index-aligned control lists and schedules the chart host to be created one
 * second later on the UI thread. The chart object exists, and the first draw happens, only after
 * that host has loaded. Loaded fills the labels, theme and selectors and subscribes to the main
 * window's wait event and the device change event, and Unloaded removes both. A selector change, a
 * full parameter load or a finished alias write redraws the chart, and a selector change also
 * saves all eight modes.
 */
using DaldeLor.Help;
using DaldeLor.Logic;
using ELTETO.Graphic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Forms.DataVisualization.Charting;

namespace ELTETO.Page
{
    /// <summary>
    /// Логика взаимодействия для OverviewPage.xaml
    /// </summary>
    public partial class OverviewPage : UserControl
    {
        #region Ключи
        /// <summary>
        /// Each key stores one channel's selector index in DSPGeneralSettings. initSelectors reads
        /// it with a default of 0, and Button_selectionEvent writes all eight keys.
        /// </summary>
        public const string kOverviewChannel0Index = "kOverviewChannel0Index";
        public const string kOverviewChannel1Index = "kOverviewChannel1Index";
        public const string kOverviewChannel2Index = "kOverviewChannel2Index";
        public const string kOverviewChannel3Index = "kOverviewChannel3Index";
        public const string kOverviewChannel4Index = "kOverviewChannel4Index";
        public const string kOverviewChannel5Index = "kOverviewChannel5Index";
        public const string kOverviewChannel6Index = "kOverviewChannel6Index";
        public const string kOverviewChannel7Index = "kOverviewChannel7Index";
        #endregion

        #region Константы

        /// <summary>
        /// updateBodeDiagram picks these colors by channel position. Only R, G and B are copied to
        /// the chart color, and alpha is always set to 255.
        /// </summary>
        private static Color kOverviewChannelColor0 = Color.FromArgb(255, 255, 0, 0);
        private static Color kOverviewChannelColor1 = Color.FromArgb(255, 0, 255, 255);
        private static Color kOverviewChannelColor2 = Color.FromArgb(255, 0, 0, 255);
        private static Color kOverviewChannelColor3 = Color.FromArgb(255, 255, 255, 0);
        private static Color kOverviewChannelColor4 = Color.FromArgb(255, 0, 255, 0);
        private static Color kOverviewChannelColor5 = Color.FromArgb(255, 255, 0, 255);
        private static Color kOverviewChannelColor6 = Color.FromArgb(255, 255, 255, 255);
        private static Color kOverviewChannelColor7 = Color.FromArgb(255, 192, 81, 49);
        #endregion

        #region Свойства

        /// <summary>
        /// The constructor fills both lists in channel order, so position i matches the ch{i}
        /// controls and DSPDevice channel i. updateLabels and updateBodeDiagram index these lists
        /// by device channel position, so a ninth device channel would throw.
        /// </summary>
        private List<ELTETO.Graphic.SelectorButton> chSelectorList = new List<ELTETO.Graphic.SelectorButton>(); // список выборщиков каналов
        private List<TextBlock> chTextBlockList = new List<TextBlock>(); // список текстовых ярлыков названий каналов
        /// <summary>
        /// Null until HostForm_Loaded runs, about one second after construction.
        /// </summary>
        BodeDiagram bodeDiagram;                                                    // диаграмма Боде
        /// <summary>
        /// Null until the constructor's timer callback creates it. OverviewPage_waitEvent sets its
        /// Visibility.
        /// </summary>
        System.Windows.Forms.Integration.WindowsFormsHost hostForm;

        /// <summary>
        /// A Graphics for the desktop handle, used here only to read the screen DPI.
        /// </summary>
        System.Drawing.Graphics graphics;
        /// <summary>
        /// Set once the selectors have received their menu entries and handler.
        /// </summary>
        bool selectorsInitialized;
        /// <summary>
        /// Holds DPI divided by 96. At 144 DPI both scales are 1.5, so the chart's 1150 x 470
        /// becomes 1725 x 705 pixels.
        /// </summary>
        float xScale;
        float yScale;
        #endregion





        /// <summary>
        /// When the constructor returns, only the lists are filled and the timer is started. The
        /// chart host and the chart do not exist yet.
        /// </summary>
        public OverviewPage()
        {
            InitializeComponent();

            // Добавляем каналы в список текст-блоков и кнопки-выборщиков
            chTextBlockList.Add(ch0TextBlock);
            chTextBlockList.Add(ch1TextBlock);
            chTextBlockList.Add(ch2TextBlock);
            chTextBlockList.Add(ch3TextBlock);
            chTextBlockList.Add(ch4TextBlock);
            chTextBlockList.Add(ch5TextBlock);
            chTextBlockList.Add(ch6TextBlock);
            chTextBlockList.Add(ch7TextBlock);

            chSelectorList.Add(ch0SelectorButton);
            chSelectorList.Add(ch1SelectorButton);
            chSelectorList.Add(ch2SelectorButton);
            chSelectorList.Add(ch3SelectorButton);
            chSelectorList.Add(ch4SelectorButton);
            chSelectorList.Add(ch5SelectorButton);
            chSelectorList.Add(ch6SelectorButton);
            chSelectorList.Add(ch7SelectorButton);


            //Создание диаграммы Боде
            //-----------------------------------------//
            graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            xScale = graphics.DpiX / 96;
            yScale = graphics.DpiY / 96;
            graphics.Dispose();

            // The variable is declared before it is assigned so the callback can capture it and
            // dispose its own timer.
            System.Threading.Timer timer = null;

            // Due time 1000 ms with period -1 makes the timer fire once, on a thread-pool thread.
            // That is why the host is built inside Application.Current.Dispatcher.Invoke on the UI
            // thread.
            timer = new System.Threading.Timer((obj) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    hostForm = new System.Windows.Forms.Integration.WindowsFormsHost();
                    hostForm.Width = 1067.0;
                    hostForm.Height = 440;
                    hostForm.Margin = new Thickness(3, 3, 0, 0);
                    hostForm.VerticalAlignment = VerticalAlignment.Top;
                    hostForm.HorizontalAlignment = HorizontalAlignment.Left;
                    // The host background uses the same 16, 19, 23 fill as the backgroundBode
                    // rectangle.
                    hostForm.Background = new SolidColorBrush(Color.FromArgb(255, 16, 19, 23));
                    // The chart is created in HostForm_Loaded, once the host has joined the visual
                    // tree.
                    hostForm.Loaded += HostForm_Loaded;

                    System.Windows.Controls.Grid.SetRow(hostForm, 0);
                    System.Windows.Controls.Grid.SetColumn(hostForm, 0);
                    // The host is added after backgroundBode, so it is drawn over that rectangle.
                    bodeGrid.Children.Add(hostForm);
                }));

                // This runs after Invoke returns, so the host is already added when the one-shot
                // timer is released.
                timer.Dispose();
            }, null, 1000, -1);      

             //------------------------------------------//
        }

        #region Размещение и события на форме
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Labels and theme do not depend on a selected setup. initSelectors returns early
            // without one and leaves the selectors empty.
            updateLabels();
            updateTheme();
            initSelectors();

            // Each subscription made here is removed in UserControl_Unloaded, so every Loaded is
            // paired with an Unloaded.
            MainWindow mainWindow1 = (MainWindow)App.Current.MainWindow;
            mainWindow1.waitEvent += OverviewPage_waitEvent;

            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
        }

        // при выгрузке со страницы
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow1 = (MainWindow)App.Current.MainWindow;
            mainWindow1.waitEvent -= OverviewPage_waitEvent;

            DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
        }
        private void HostForm_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("hostForm size actual " + hostForm.ActualWidth + ", " + hostForm.ActualHeight);

            if (bodeDiagram != null)
            {
                updateBodeDiagram();
                return;
            }

            // Size and Location are in pixels, so both are multiplied by the DPI scales. At 96 DPI
            // the chart is 1150 x 470 placed at -55, -15, which shifts it up and left inside its
            // panel.
            bodeDiagram = new BodeDiagram(false);

            bodeDiagram.Graph.Size = new System.Drawing.Size((int)(1150 * xScale), (int)(470 * yScale));
            bodeDiagram.Graph.Location = new System.Drawing.Point((int)(-55 * xScale), (int)(-15 * yScale));

            // The panel becomes the host's child before the first draw, which needs bodeDiagram to
            // exist.
            hostForm.Child = bodeDiagram.pannello;

            updateBodeDiagram();

            Console.WriteLine("hostForm size " + hostForm.Width + ", " + hostForm.Height);

        }
        #endregion

        #region Интерфейс
        //Инициализация всех кнопок-выборщиков //
        void initSelectors()
        {
            // Without a selected setup, no items are added and no handler is attached.
            Setup current = DSPDevice.GetInstance().SelectedSetup;
            if (current == null) return;
            if (selectorsInitialized) return;

            // Entry i belongs to chSelectorList[i]. It is the saved index for that channel, or 0
            // when nothing was saved.
            ArrayList indexesList = new ArrayList();
            indexesList.Add(DSPGeneralSettings.GetInstance().intForKey(kOverviewChannel0Index, 0));
            indexesList.Add(DSPGeneralSettings.GetInstance().intForKey(kOverviewChannel1Index, 0));
            indexesList.Add(DSPGeneralSettings.GetInstance().intForKey(kOverviewChannel2Index, 0));
            indexesList.Add(DSPGeneralSettings.GetInstance().intForKey(kOverviewChannel3Index, 0));
            indexesList.Add(DSPGeneralSettings.GetInstance().intForKey(kOverviewChannel4Index, 0));
            indexesList.Add(DSPGeneralSettings.GetInstance().intForKey(kOverviewChannel5Index, 0));
            indexesList.Add(DSPGeneralSettings.GetInstance().intForKey(kOverviewChannel6Index, 0));
            indexesList.Add(DSPGeneralSettings.GetInstance().intForKey(kOverviewChannel7Index, 0));


            foreach (var item in chSelectorList)
            {
                // The setup decides the menu. It offers four entries (0 OFF, 1 Full, 2 Crossovers,
                // 3 EQs) or only OFF and Full, and these positions are the values
                // updateBodeDiagram branches on.
                if (current.areChangesAllowed())
                {
                    item.addItem(LocalizerStrings.LocalizeString("OFF", "OFF"));
                    item.addItem(LocalizerStrings.LocalizeString("Full", "Full"));
                    item.addItem(LocalizerStrings.LocalizeString("Crossovers", "Crossovers"));
                    item.addItem(LocalizerStrings.LocalizeString("EQs", "EQs"));

                    item.SelectedIndex = (int)indexesList[chSelectorList.IndexOf(item)];
                }
                else
                {
                    item.addItem(LocalizerStrings.LocalizeString("OFF", "OFF"));
                    item.addItem(LocalizerStrings.LocalizeString("Full", "Full"));

                    // Only two entries exist here, so a saved 2 or 3 shows as 0 (OFF), while a
                    // saved 0 or 1 stays. The stored value is not rewritten at this point.
                    int selectedTranserFunctionMode = (int)indexesList[chSelectorList.IndexOf(item)];
                    item.SelectedIndex = selectedTranserFunctionMode < 2 ? selectedTranserFunctionMode : 0;
                }

                // All selectors share one handler, which redraws the chart and re-saves every
                // index.
                item.selectionEvent += new SelectorButtonDidChangeIndex(Button_selectionEvent);
            }
            selectorsInitialized = true;
        }

        // Обновление всех ярлыков каналов //
        void updateLabels()
        {
            // The loop runs over the device's channels. Without an alias the label is the
            // localized "Channel" plus a 1-based number, so index 2 becomes "Channel 3".
            for (int i = 0; i < DSPDevice.GetInstance().Channels.Count; i++)
            {
                DaldeLor.Logic.Channels.Channel channel = (DaldeLor.Logic.Channels.Channel)DSPDevice.GetInstance().Channels[i];
                TextBlock tb = (TextBlock)chTextBlockList[i];
                tb.Text = channel.Alias != null ? channel.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + " " + (i + 1);
            }
        }

        // Обновить цвета всех элементов страницы //
        void updateTheme()
        {

            // The theme picks the background image through the suffix from stringCurrentTheme.
            // Label color is the day font for Theme.Day and the night font for any other theme.
            Theme theme = ThemeMonitor.GetInstance().CurrentTheme;

            backgroundImage.Source = new BitmapImage(new Uri("/Resources/back_overview_channels_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            foreach (TextBlock item in chTextBlockList)
            {
                item.Foreground = theme == Theme.Day ? new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontDay) : new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontNight);
            }
        }

        #endregion

        #region Логика работы
        // Обновить значения диаграммы Боде
        void updateBodeDiagram()
        {
            if (bodeDiagram == null) return;
            // Отчищаем диаграмму и заполняем новыми AND выбранными каналами
            bodeDiagram.Graph.Series.Clear();
            // Stays true until some channel yields a response list. In that case the flat fallback
            // line below is drawn instead.
            bool emptySeries = true;                                                    // проверка на заполненность
            ArrayList channelsList = DSPDevice.GetInstance().Channels;                  // получаем список каналов
            Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;                 // выбранный сетап
            for (int i = 0; i < channelsList.Count; i++)
            {
                DaldeLor.Logic.Channels.Channel channel = (DaldeLor.Logic.Channels.Channel)channelsList[i]; // выбор канала
                ELTETO.Graphic.SelectorButton button = (ELTETO.Graphic.SelectorButton)chSelectorList[i];              // выбор кнопки, связанной с каналом
                List<BodePairValues> array = null;

                // если вид кнопки 1 - полный - включены все АЧХ всех каналов
                // если вид кнопки 2 - включены АЧХ банков кроссоверов всех каналов
                // если вид кнопки 3 - отключены АЧХ банков кроссоверов всех каналов
                if (currentSetup != null && currentSetup.areChangesAllowed())
                {
                    // Index 1 draws the full response, 2 the crossover response and 3 the EQ
                    // response. Index 0 leaves array null, so that channel adds no series.
                    if (button.SelectedIndex == 1)
                        array = channel.getTransferFunction();
                    else if (button.SelectedIndex == 2)
                        array = channel.getXOversTransferFunction();
                    else if (button.SelectedIndex == 3)
                        array = channel.getEQsTransferFunction(false);
                }
                else
                {
                    // When changes are not allowed, only index 1 draws, using the free EQ
                    // response. Any other index skips the channel.
                    if (button.SelectedIndex == 1)
                        array = channel.getFreeEQsTransferFunction();
                }

                if (array != null)
                {
                    if (emptySeries)
                        emptySeries = false;

                    // отрисовать на графике
                    Series series = new Series();
                    // Stays true only if every point has X equal to 0, and also for an empty list.
                    // Such a series is drawn as a straight Line, any other as a Spline.
                    bool isLine = true;
                    for (int j = 0; j < array.Count(); j++)
                    {
                        BodePairValues pair = array.ElementAt(j);
                        series.Points.AddXY(pair.XValue, pair.YValue);
                        if (pair.XValue != 0)
                            isLine = false;
                    }

                    System.Windows.Media.Color winColor = new System.Windows.Media.Color();

                    // The index chooses the color. Positions beyond 7 fall back to the channel 0
                    // color.
                    switch (i)
                    {
                        case 0:
                            winColor = kOverviewChannelColor0;
                            break;
                        case 1:
                            winColor = kOverviewChannelColor1;
                            break;
                        case 2:
                            winColor = kOverviewChannelColor2;
                            break;
                        case 3:
                            winColor = kOverviewChannelColor3;
                            break;
                        case 4:
                            winColor = kOverviewChannelColor4;
                            break;
                        case 5:
                            winColor = kOverviewChannelColor5;
                            break;
                        case 6:
                            winColor = kOverviewChannelColor6;
                            break;
                        case 7:
                            winColor = kOverviewChannelColor7;
                            break;
                        default:
                            winColor = kOverviewChannelColor0;
                            break;
                    }

                    series.Color = System.Drawing.Color.FromArgb(255, winColor.R, winColor.G, winColor.B);

                    // Even channels draw 2 px wide and odd channels 1 px, so channels 0 and 1 also
                    // differ in width. For example, channel 3 draws 1 px wide.
                    if (i % 2 != 0)
                        series.BorderWidth = 1;
                    else
                        series.BorderWidth = 2;


                    // The Tag holds the channel position as a string, for example "5".
                    series.Tag = i.ToString();
                    if (isLine)
                        series.ChartType = SeriesChartType.Line;
                    else
                        series.ChartType = SeriesChartType.Spline;

                    bodeDiagram.Graph.Series.Add(series);
                }
            }
            if (emptySeries)
            {
                // With no channel selected, the legends are cleared and one flat line is drawn
                // over channel 0's EQ frequency points. This needs at least one channel in the
                // list.
                bodeDiagram.Graph.Legends.Clear();

                // нет выбранных каналов - отрисовать фоновую линию
                DaldeLor.Logic.Channels.Channel channel = (DaldeLor.Logic.Channels.Channel)channelsList[0]; // выбор канала
                                                                                                                                 // отрисовать АЧХ
                List<BodePairValues> array = channel.getEQsTransferFunction(false);

                System.Windows.Media.Color winColor = kOverviewChannelColor0;

                Series seriesN0 = new Series();
                seriesN0.Color = System.Drawing.Color.FromArgb(255, winColor.R, winColor.G, winColor.B);
                seriesN0.BorderWidth = 1;
                seriesN0.ChartType = SeriesChartType.Line;
                // Uses channel 0's tag and color for the fallback line.
                seriesN0.Tag = "0";

                for (int j = 0; j < array.Count; j++)
                {
                    BodePairValues pair = array[j];
                    // Only the X values are taken from the response. Every point is placed at Y =
                    // -50, so the line is flat.
                    seriesN0.Points.AddXY(pair.XValue, -50);
                }

                bodeDiagram.Graph.Series.Add(seriesN0);
            }
        }

        #endregion

        #region Реакция интерфейса на события

        // Событие срабатывает при нажатии на любую кнопку-выборщик
        void Button_selectionEvent(SelectorButton source, int index)
        {
            // перерисовать диаграмму
            updateBodeDiagram();

            // Запомнить состояние кнопок
            DSPGeneralSettings.GetInstance().setIntForKey(kOverviewChannel0Index, ch0SelectorButton.SelectedIndex);
            // Every selector's index is written, whichever one changed, so the stored keys always
            // mirror all eight buttons. The chart is redrawn before the keys are saved.
            DSPGeneralSettings.GetInstance().setIntForKey(kOverviewChannel1Index, ch1SelectorButton.SelectedIndex);
            DSPGeneralSettings.GetInstance().setIntForKey(kOverviewChannel2Index, ch2SelectorButton.SelectedIndex);
            DSPGeneralSettings.GetInstance().setIntForKey(kOverviewChannel3Index, ch3SelectorButton.SelectedIndex);
            DSPGeneralSettings.GetInstance().setIntForKey(kOverviewChannel4Index, ch4SelectorButton.SelectedIndex);
            DSPGeneralSettings.GetInstance().setIntForKey(kOverviewChannel5Index, ch5SelectorButton.SelectedIndex);
            DSPGeneralSettings.GetInstance().setIntForKey(kOverviewChannel6Index, ch6SelectorButton.SelectedIndex);
            DSPGeneralSettings.GetInstance().setIntForKey(kOverviewChannel7Index, ch7SelectorButton.SelectedIndex);
        }
        #endregion

        #region Обработчики сигналов
        // Анимация ожидания передачи данных - скрыть или показать диаграмму
        private void OverviewPage_waitEvent(WaitingAnimation animation)
        {
            // An animation start hides the chart host, and any other value shows it again. Hidden
            // keeps its layout space, so the page does not reflow.
            if (hostForm == null) return;
            if (animation == WaitingAnimation.AnimationStart)
                hostForm.Visibility = Visibility.Hidden;
            else
                hostForm.Visibility = Visibility.Visible;

        }

        // изменился статус девайса - поговорим
        void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<String, object> accessoryData)
        {
            // Данные были полностью загружены с девайса, обновить коэффициенты
            if (TypeChangeEnum.DSP_DEVICE_ALL_PARAMETERS_LOADED == change)
            {
                // Invoke runs the redraw on this control's UI thread and blocks the calling thread
                // until it finishes.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // перерисовать диаграмму
                    updateBodeDiagram();
                }));
            }

            // Метки каналов изменены
            if (TypeChangeEnum.DSP_ALL_ALIASES_WRITTEN == change)
            {
                // A finished alias write refills the channel labels and redraws the chart.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    updateLabels();
                    // перерисовать диаграмму
                    updateBodeDiagram();
                }));
            }
        }
        #endregion
    }
}

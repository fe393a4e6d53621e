/*
 * A horizontal two-thumb crossover slider: a high-pass thumb and a low-pass thumb sit on a track
 * divided into nTicks steps, with a progress image stretched between their centres. Tick values
 * are the model, and updateThumbPosition turns them into left margins (tick times step width) and
 * redraws the progress image. Mouse drags work the other way, moving the captured thumb by pixel
 * deltas and reading ticks back with computeTickFromThumbCenter. The wheel and arrow keys step
 * whichever thumb has keyboard focus by one tick. Every tick change from user input raises
 * changedValueEvent, while the property setters change ticks without raising it.
 */
using DaldeLor.Help;
using DaldeLor.Logic.Filters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ELTETO.Graphic
{
    /// <summary>
    /// Logica di interazione per xOverSlider.xaml
    /// </summary>
    public partial class xOverSlider : UserControl
    {
        #region Private Field

        /// <summary>
        /// Carries only the sender and which filter changed, so handlers read the new value from
        /// HPFTick or LPFTick.
        /// </summary>
        public event xOverSliderDidChangeValue changedValueEvent;
        /// <summary>
        /// Pointer position, relative to this control, at the previous drag move. Each move's
        /// horizontal delta is measured from it.
        /// </summary>
        Point oldLocation;

        /// <summary>
        /// Stays false until the first captured move, which only records oldLocation; later moves
        /// apply deltas. It is cleared on mouse up and on arrow-key release.
        /// </summary>
        private bool isDragging = false;


        /// <summary>
        /// When false, removeEvents has detached all input handlers and the thumbs cannot take
        /// focus.
        /// </summary>
        private bool enabled = true;

        /// <summary>
        /// Tick values run from 0 to nTicks inclusive, so the default gives 301 positions.
        /// </summary>
        private int nTicks = 300; // da 0 a 300
        /// <summary>
        /// The defaults keep hpfTick below lpfTick, the order the setters restore.
        /// </summary>
        private int lpfTick = 200;
        private int hpfTick = 50;

        #endregion Private Field

        #region Event Method

        /************ LOADED ************/
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after layout because ActualWidth is 0 before it, which would put every thumb at
            // margin 0 or worse.
            updateTheme();
            updateProgressImage();
            updateThumbPosition();
        }

       
        #endregion Event Method

        #region Properties
        /// <summary>
        /// Specifica il numero massimo di tacche sul fader
        /// </summary>
        public int Ticks
        {
            get { return nTicks; }
            set
            {
                // Shrinking the range pulls lpfTick down to the new maximum and then keeps hpfTick
                // one below it. With Ticks = 100, an lpf of 200 and hpf of 150 become 100 and 99,
                // while an hpf of 50 stays.
                nTicks = value;
                if (lpfTick > nTicks)
                    lpfTick = nTicks;

                if (!(hpfTick < lpfTick))
                    hpfTick = lpfTick - 1;

                updateThumbPosition();
            }
        }

        /// <summary>
        /// Specifica qual'è la tacca dello slider inferiore
        /// </summary>
        public int LPFTick
        {
            get { return lpfTick; }
            set
            {
                // Values above nTicks are capped to nTicks.
                if (!(value > nTicks))
                    lpfTick = value;
                else
                    lpfTick = nTicks;

                // Pushes hpfTick below the new value but not below 0. Setting 30 while hpf is 50
                // makes hpf 29; setting 0 makes it 0, so both can sit on tick 0.
                if (hpfTick > lpfTick)
                    hpfTick = (lpfTick - 1) > 0 ? (lpfTick - 1) : 0;

                updateThumbPosition();
            }
        }

        /// <summary>
        /// Specifica qual'è la tacca dello slider superiore
        /// </summary>
        public int HPFTick
        {
            get { return hpfTick; }
            set
            {
                // Negative values become 0.
                if (!(0 > value))
                    hpfTick = value;
                else
                    hpfTick = 0;

                // Pushes lpfTick just above hpfTick, capped at nTicks. Setting hpf to 250 with lpf
                // 200 and nTicks 300 makes lpf 251; setting hpf to 300 leaves both at 300.
                if (lpfTick < hpfTick)
                    lpfTick = (hpfTick + 1 < nTicks) ? hpfTick + 1 : nTicks;

                updateThumbPosition();
            }
        }

        /// <summary>
        /// Indica se il trascinamento è in corso
        /// </summary>
        public bool IsDragging
        {
            // The key and mouse handlers also write this field. Setting it from outside changes
            // whether the next captured move applies a delta or only records the start point.
            get { return isDragging; }
            set { isDragging = value; }
        }

        /// <summary>
        /// Indica se i due slider possono essere spostati o meno
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                // Switches the progress image between the enabled and disabled artwork.
                updateProgressImage();

                // Funzionalità implicita
                removeEvents();
                // Detaching first and attaching only when enabled leaves exactly one subscription
                // per handler. Removing a handler that is not attached does nothing, and the
                // constructor has already attached each one once.
                if (enabled)
                    addEvents();
            }
        }

        #endregion Properties

        #region Constructor

        public xOverSlider()
        {
            InitializeComponent();
            // Handlers start attached to match the initial value of enabled, which is true.
            addEvents();
        }
        #endregion Constructor

        #region Private Method

        /// <summary>
        /// The mouse handlers are hooked to MouseDown and MouseUp, so any button starts and ends a
        /// capture. Making the thumbs focusable lets them take keyboard focus, which the wheel and
        /// key handlers require.
        /// </summary>
        private void addEvents()
        {
            // Thumb [BOTH]
            hpfThumbImage.MouseDown += thumb_MouseLeftButtonDown;
            hpfThumbImage.MouseUp += thumb_MouseLeftButtonUp;
            hpfThumbImage.MouseMove += thumb_MouseMove;

            lpfThumbImage.MouseDown += thumb_MouseLeftButtonDown;
            lpfThumbImage.MouseUp += thumb_MouseLeftButtonUp;
            lpfThumbImage.MouseMove += thumb_MouseMove;

            // Eventi Slider [BOTH]
            hpfThumbImage.PreviewKeyDown += slider_PreviewKeyDown;
            hpfThumbImage.PreviewKeyUp += slider_PreviewKeyUp;

            lpfThumbImage.PreviewKeyDown += slider_PreviewKeyDown;
            lpfThumbImage.PreviewKeyUp += slider_PreviewKeyUp;

            // Eventi Mouse
            this.MouseWheel += slider_MouseWheel;

            lpfThumbImage.Focusable = true;
            hpfThumbImage.Focusable = true;
        }

        private void removeEvents()
        {
            // Thumb [BOTH]
            hpfThumbImage.MouseDown -= thumb_MouseLeftButtonDown;
            hpfThumbImage.MouseUp -= thumb_MouseLeftButtonUp;
            hpfThumbImage.MouseMove -= thumb_MouseMove;

            lpfThumbImage.MouseDown -= thumb_MouseLeftButtonDown;
            lpfThumbImage.MouseUp -= thumb_MouseLeftButtonUp;
            lpfThumbImage.MouseMove -= thumb_MouseMove;

            // Eventi Slider [BOTH]
            hpfThumbImage.PreviewKeyDown -= slider_PreviewKeyDown;
            hpfThumbImage.PreviewKeyUp -= slider_PreviewKeyUp;

            lpfThumbImage.PreviewKeyDown -= slider_PreviewKeyDown;
            lpfThumbImage.PreviewKeyUp -= slider_PreviewKeyUp;

            // Eventi Mouse
            this.MouseWheel -= slider_MouseWheel;

            // While disabled, the thumbs cannot take keyboard focus again.
            lpfThumbImage.Focusable = false;
            hpfThumbImage.Focusable = false;
        }

        private void updateTheme()
        {
            string theme = ThemeMonitor.GetInstance().stringCurrentTheme();
            // The theme name from ThemeMonitor is appended to each file name, so each theme needs
            // its own images under /Resources. This runs only from Loaded, so a later theme change
            // does not swap these images.
            backgroundImage.Source = new BitmapImage(new Uri("/Resources/back_slider_hor" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            hpfThumbImage.Source = new BitmapImage(new Uri("/Resources/slider_hor_thumbnail" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            lpfThumbImage.Source = new BitmapImage(new Uri("/Resources/slider_hor_thumbnail" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

        }

        private void updateProgressImage()
        {
            progressImage.Source = enabled ? new BitmapImage(new Uri("/Resources/slider_hor_progress.png", UriKind.Relative)) :
                new BitmapImage(new Uri("/Resources/slider_hor_progress_disabled.png", UriKind.Relative));
        }

        private void updateProgress()
        {
            // The progress image spans from centre to centre using each thumb's declared Width.
            // Thumb margins of 40 and 200 with a width of 20 give a left margin of 50 and a width
            // of 160.
            double startOffset = CenterPoint(hpfThumbImage).X;
            double endOffset = CenterPoint(lpfThumbImage).X;

            Thickness thick = progressImage.Margin;
            thick.Left = startOffset;

            progressImage.Margin = thick;
            progressImage.Width = endOffset - startOffset;
        }

        private void updateThumbPosition()
        {
            // frame utilizzabile
            double progressWidth = ActualWidth - hpfThumbImage.ActualWidth;
            // The usable track is the control width minus one thumb, so at nTicks the thumb's
            // right edge meets the control's right edge. A width of 320, a thumb of 20 and 300
            // ticks give a 1.0 px step, placing hpf 50 at 50 px and lpf 200 at 200 px.
            double stepDistance = (progressWidth / nTicks);

            // il punto 0% lo barrisco per la margin
            double minimalDistance = 0;
            // Only the left margin places the thumbs, since they are left-aligned in the XAML.
            hpfThumbImage.Margin = new Thickness((minimalDistance + (hpfTick * stepDistance)), 0, 0, 0);
            lpfThumbImage.Margin = new Thickness((minimalDistance + (lpfTick * stepDistance)), 0, 0, 0);

            updateProgress();
        }

        /// <summary>
        /// Calcola la tacca corrispondente al centro del thumb
        /// </summary>
        private int computeTickFromThumbCenter(Image thumbImage)
        {
            double tick = 0;
            double progressWidth = ActualWidth - thumbImage.ActualWidth;
            double stepDistance = (progressWidth / nTicks);
            double startCenter = thumbImage.ActualWidth / 2;

            // Finds the smallest tick whose centre is at or right of the thumb's centre, which
            // comes down to rounding margin/step up. With a 1.0 px step, a margin of 53.2 gives 54
            // and a margin of 53.0 gives 53.
            while (startCenter + (tick * stepDistance) < thumbImage.Margin.Left + (thumbImage.ActualWidth / 2))
                tick++;

            return (int)tick;
        }

        private static Point CenterPoint(Image img)
        {
            // Other alignments measure from the right margin. Both branches use Width, not
            // ActualWidth.
            if (img.HorizontalAlignment == HorizontalAlignment.Left)
                return new Point(img.Margin.Left + (img.Width / 2), (img.Height / 2));
            else
                return new Point(img.Margin.Right - (img.Width / 2), img.Height / 2);
        }
        #endregion


        #region Event Method

        #region Mouse

        /// <summary>
        /// Cattura l'evento di click del mouse sul control row
        /// </summary>
        private void thumb_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // Focus makes this thumb the target of the wheel and arrow keys. Capture keeps
            // MouseMove arriving after the pointer leaves the thumb, and it tells thumb_MouseMove
            // which thumb is being dragged.
            isDragging = false;
            if ((Image)sender == hpfThumbImage)
            {
                hpfThumbImage.Focus();
                Keyboard.Focus(hpfThumbImage);
                Mouse.Capture(hpfThumbImage);
            }
            else if ((Image)sender == lpfThumbImage)
            {
                lpfThumbImage.Focus();
                Keyboard.Focus(lpfThumbImage);
                Mouse.Capture(lpfThumbImage);
            }
        }

        private void thumb_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // Once capture is released, moves find no captured thumb and do nothing, and the next
            // drag starts by recording a fresh start point.
            isDragging = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Cattura l'evento di "Movimento" del mouse sul control
        /// - codice mouse
        /// <http://social.msdn.microsoft.com/Forums/vstudio/en-US/3ab9def7-7b55-48b2-8b34-92dc85663fd7/dragmoving-of-border-control?forum=wpf>
        /// </summary>
        private void thumb_MouseMove(object source, MouseEventArgs e)
        {
            Image thumbImage = null;
            Image anotherThumbImage = null;

            double pass = 0;
            double stop = 0;


            // The high-pass thumb moves from 0 until its right edge touches the low-pass thumb's
            // left edge. The low-pass thumb moves from the high-pass thumb's right edge to the
            // control's right edge.
            if (Mouse.Captured == hpfThumbImage)
            {
                thumbImage = hpfThumbImage;
                anotherThumbImage = lpfThumbImage;

                pass = 0;
                stop = lpfThumbImage.Margin.Left; // margine sx dello slider lpf
            }
            else if (Mouse.Captured == lpfThumbImage)
            {
                thumbImage = lpfThumbImage;
                anotherThumbImage = hpfThumbImage;

                pass = hpfThumbImage.Margin.Left + hpfThumbImage.Width;
                stop = ActualWidth;
            }

            if (thumbImage != null)
            {
                if (isDragging)
                {
                    // spostamento
                    Point currPoint = Mouse.GetPosition(this);
                    // The pointer is read relative to the control, not the thumb, because the
                    // thumb itself moves under it.
                    double deltaX = currPoint.X - oldLocation.X;
                    oldLocation = currPoint;

                    // The left bound is checked first. Otherwise the move applies while the right
                    // edge stays before stop, and if not, the thumb is pinned with its right edge
                    // on stop.
                    if (thumbImage.Margin.Left + deltaX < pass)
                        thumbImage.Margin = new Thickness(pass, 0, 0, 0);
                    else if (thumbImage.Margin.Left + thumbImage.ActualWidth + deltaX < stop)
                        thumbImage.Margin = new Thickness(thumbImage.Margin.Left + deltaX, 0, 0, 0);
                    else if (thumbImage.Margin.Left + thumbImage.ActualWidth + deltaX >= stop)
                        thumbImage.Margin = new Thickness(stop - thumbImage.ActualWidth, 0, 0, 0);

                    // Calcolo del nuovo {HPF, LPF}Tick
                    int newHPFTick = computeTickFromThumbCenter(hpfThumbImage);
                    // Both ticks are read back on every move, including the one for the thumb not
                    // being dragged.
                    int newLPFTick = computeTickFromThumbCenter(lpfThumbImage);

                    updateProgress();
                    // Ticks go straight into the fields, bypassing the setters' clamps, and each
                    // one that differs raises the event. At 1.0 px per tick, dragging hpf from
                    // margin 50 to 53.2 moves hpfTick from 50 to 54.
                    if (!(newHPFTick == hpfTick))
                    {
                        hpfTick = newHPFTick;
                        // Variazione dei centri
                        if (changedValueEvent != null)
                            changedValueEvent(this, xOverEnum.HighPassFilter);
                    }

                    if (!(newLPFTick == lpfTick))
                    {
                        lpfTick = newLPFTick;
                        // Variazione dei centri
                        if (changedValueEvent != null)
                            changedValueEvent(this, xOverEnum.LowPassFilter);
                    }

                }
                else
                {
                    // The first move after capture only records the start point, so the thumb does
                    // not jump by the distance since an earlier drag.
                    isDragging = true;
                    oldLocation = Mouse.GetPosition(this);
                }
            }
        }

        /// <summary>
        /// Cattura l'evento di "Movimento di scrool" del mouse sul control
        /// </summary>
        private void slider_MouseWheel(object source, MouseWheelEventArgs e)
        {
            /// controlla che il thumb dello slider sia stato selezionato
            if (!hpfThumbImage.IsFocused && !lpfThumbImage.IsFocused)
                return;

            // The focused thumb decides the range: hpf moves over 0..lpfTick and lpf over
            // hpfTick..nTicks, so the two may meet on the same tick.
            int usedTick = hpfThumbImage.IsFocused ? hpfTick : lpfTick;
            int min = hpfThumbImage.IsFocused ? 0 : hpfTick;
            int max = hpfThumbImage.IsFocused ? lpfTick : nTicks;

            // A negative Delta steps down one tick whatever its size; any other Delta, including
            // zero, steps up one tick.
            if (e.Delta < 0)
            {
                if (usedTick > min)
                {
                    usedTick--;
                    if (hpfThumbImage.IsFocused)
                        hpfTick = usedTick;
                    else if (lpfThumbImage.IsFocused)
                        lpfTick = usedTick;
                    // Thumbs are repositioned from the new tick before the event is raised.
                    updateThumbPosition();

                    if (changedValueEvent != null)
                        changedValueEvent(this, hpfThumbImage.IsFocused ? xOverEnum.HighPassFilter : xOverEnum.LowPassFilter);
                }
            }
            else
            {
                // At max the tick stays where it is and no event is raised.
                if (usedTick < max)
                {
                    usedTick++;
                    if (hpfThumbImage.IsFocused)
                        hpfTick = usedTick;
                    else if (lpfThumbImage.IsFocused)
                        lpfTick = usedTick;
                    updateThumbPosition();

                    if (changedValueEvent != null)
                        changedValueEvent(this, hpfThumbImage.IsFocused ? xOverEnum.HighPassFilter : xOverEnum.LowPassFilter);
                }
            }
        }
        #endregion Mouse

        #region Keyboard
        /// <summary>
        /// controlla il rilascio di un pulsante della tastiera
        /// </summary>
        private void slider_PreviewKeyUp(object source, KeyEventArgs e)
        {
            // Releasing an arrow key ends the key drag and is marked handled like the press.
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
                isDragging = false;
            }
        }

        /// <summary>
        /// controlla la pressione di un pulsante della tastiera
        /// </summary>
        private void slider_PreviewKeyDown(object source, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                /// controlla che il thumb dello slider sia stato selezionato
                if (!hpfThumbImage.IsFocused && !lpfThumbImage.IsFocused)
                    return;

                // Marking the arrow key handled in the tunnelling preview keeps later handlers on
                // its route from acting on it.
                e.Handled = true;
                isDragging = true;

                // HPF e LPF sono usati per definire tutto il controllo: se uno dei due non è selezionato servono per la consistenza
                int usedTick = hpfThumbImage.IsFocused ? hpfTick : lpfTick;
                int min = hpfThumbImage.IsFocused ? 0 : hpfTick;
                int max = hpfThumbImage.IsFocused ? lpfTick : nTicks;

                // Left and Down step the focused thumb down one tick, and Right and Up step it up,
                // within the same bounds as the wheel. With hpf 50 focused and lpf 51, Right moves
                // hpf to 51, and a second Right does nothing.
                if (e.Key == Key.Left || e.Key == Key.Down)
                {
                    if (usedTick > min)
                    {
                        usedTick--;
                        if (hpfThumbImage.IsFocused)
                            hpfTick = usedTick;
                        else if (lpfThumbImage.IsFocused)
                            lpfTick = usedTick;
                        updateThumbPosition();

                        if (changedValueEvent != null)
                            changedValueEvent(this, hpfThumbImage.IsFocused ? xOverEnum.HighPassFilter : xOverEnum.LowPassFilter);
                    }
                }
                else
                {
                    if (usedTick < max)
                    {
                        usedTick++;
                        if (hpfThumbImage.IsFocused)
                            hpfTick = usedTick;
                        else if (lpfThumbImage.IsFocused)
                            lpfTick = usedTick;
                        updateThumbPosition();

                        if (changedValueEvent != null)
                            changedValueEvent(this, hpfThumbImage.IsFocused ? xOverEnum.HighPassFilter : xOverEnum.LowPassFilter);
                    }
                }
            }
        }
        #endregion Keyboard

        #endregion Event Method
    }
}

/*
 * Draws a circular wait indicator: a fixed background ring, a blue ring that turns in 5-degree
 * steps, and a centred caption. A System.Timers.Timer fires on a pool thread, and each tick is
 * sent to the UI dispatcher to advance the angle and apply a RotateTransform. Ring sizes and
 * colours come from the control's actual size on load and again whenever ThemeMonitor reports a
 * theme change. Callers start and stop the spin with StartAnimating and StopAnimating and set the
 * caption with UpdateTitle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;
using System.Threading;
using System.Windows.Threading;
using DaldeLor.Help;

namespace ELTETO.Graphic
{
    /// <summary>
    /// Logica di interazione per WaitingIndicator.xaml
    /// </summary>
    public partial class WaitingIndicator : UserControl
    {
        private const double kMaxAngle = 360.0;
        private const double kMinAngle = 0.0;
        private const double kProgressAngle = 5.0;

        private System.Timers.Timer animationTimer;
        /// <summary>
        /// Current rotation in degrees. It is read and written only inside the dispatcher callback,
        /// so it is only touched on the UI thread.
        /// </summary>
        private double angle = -kMinAngle;

        private int millisecondTimer = 1;

        private readonly object timerLock = new object();
        private bool animationRequested;

        public WaitingIndicator()
        {
            InitializeComponent();
            animationTimer = new System.Timers.Timer();
            animationTimer.Elapsed += new ElapsedEventHandler(updateProgress);
            animationTimer.Interval = millisecondTimer;

            ThemeMonitor.GetInstance().changeEvent += WaitingIndicator_changeEvent;
        }

        #region Private Method

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateArcProperty();
        }

        private void updateArcProperty()
        {
            // The background ring colour follows the day or night theme, while the progress ring
            // keeps one colour in both.
            var backgroundColor = ThemeMonitor.GetInstance().CurrentTheme == DaldeLor.Help.Theme.Day ? DaldeLor.Constants.kEltarenColorBackgroundWaitingDay : DaldeLor.Constants.kEltarenColorBackgroundWaitingNight;

            // Sizes scale with ActualWidth, so they are only valid after layout. For a control 100
            // wide, the stroke is 3, the radius is 48.5 (the stroke's outer edge meets the control
            // edge) and the caption font is 23.
            double width = ActualWidth;
            double height = ActualHeight;
            double strokeThickness = width * 0.03;
            double radius = width / 2.0 - strokeThickness / 2.0;
            // Background circle
            backgroundCircle.Center = new Point(width / 2, height / 2);
            backgroundCircle.StrokeThickness = strokeThickness;
            backgroundCircle.Radius = radius;
            backgroundCircle.Stroke = new SolidColorBrush(backgroundColor);

            // Progress circle
            progressCircle.Center = new Point(width / 2, height / 2);
            progressCircle.StrokeThickness = strokeThickness;
            progressCircle.Radius = radius;
            progressCircle.Stroke = new SolidColorBrush(DaldeLor.Constants.kEltarenColorLightBlue);

            // Label property
            indicatorLabel.FontSize = width * 0.23;
        }

        private void MakeRotation()
        {
            // Clamp so the transform never gets an angle outside 0..360.
            if (angle < 0)
                angle = 0;

            if (angle > kMaxAngle)
                angle = kMaxAngle;

            var rotateTransform = new RotateTransform(angle);

            // An origin of 0.5,0.5 turns the ring about its own centre instead of its top-left
            // corner.
            progressCircle.RenderTransformOrigin = new Point(0.5, 0.5);
            progressCircle.RenderTransform = rotateTransform;
        }

        private void updateProgress(object source, ElapsedEventArgs e)
        {
            var priority = System.Windows.Threading.DispatcherPriority.Normal;
            // Elapsed runs on a pool thread, so the angle change and transform are sent to the UI
            // thread that owns progressCircle. Invoke waits until that work finishes.
            Dispatcher.Invoke(priority, new Action(delegate
            {
                // The angle runs 0, 5, …, 360. The next tick gives 365, which wraps back to 0.
                angle += kProgressAngle;
                if (angle > kMaxAngle)
                    angle = kMinAngle;

                MakeRotation();
            }));
        }

        private void startTimeout()
        {
            lock (timerLock)
            {
                if (animationTimer != null && animationRequested)
                {
                    animationTimer.Start();
                }
            }
        }

        #endregion Private Method

        #region Public Method

        public void StartAnimating()
        {
            // Stopping first means a second StartAnimating call does not start the spin on top of
            // a running one.
            StopAnimating();
            lock (timerLock)
                animationRequested = true;

            // nuovo thread, perchè altrimenti la view bloccava il rendering fino alla fine del progresso
            Thread oThread = new Thread(new ThreadStart(startTimeout));
            oThread.IsBackground = true;
            oThread.Name = "Thread animazione";

            // Start the thread
            oThread.Start();

        }

        public void StopAnimating()
        {
            lock (timerLock)
            {
                animationRequested = false;
                if (animationTimer.Enabled)
                    animationTimer.Stop();
            }
        }

        public void UpdateTitle(string value)
        {
            indicatorLabel.Content = value;
        }

        /// <summary>
        /// A theme change recolours and resizes the rings.
        /// </summary>
        private void WaitingIndicator_changeEvent()
        {
            updateArcProperty();
        }

        #endregion Public Method
    }
}

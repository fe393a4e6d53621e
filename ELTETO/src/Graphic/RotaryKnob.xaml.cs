/*
 * Turns pointer, wheel and arrow-key input into a knob angle in degrees, clamped between lower and
 * upper limits that default to 0 and 360, and redraws a rotated marker image and progress arcs to
 * match. Every change goes through MakeRotation, which adds a delta, clamps it, rotates the
 * marker, moves the arc start and can raise rotationEvent. The angle is also exposed as a tick
 * index, where one tick is 360 divided by Ticks degrees. Sizes, colours and theme images are
 * applied on Loaded, and the images reload whenever ThemeMonitor raises its change event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DaldeLor;
using DaldeLor.Help;

namespace ELTETO.Graphic
{
    /// <summary>
    /// Interaction logic for RotaryKnob.xaml
    /// </summary>
    public partial class RotaryKnob : UserControl
    {
        /// <summary>
        /// When true, keys, wheel and drag leave the angle alone, but unlike IsGestureEnabled it
        /// does not dim the control, and a mouse press still takes capture.
        /// </summary>
        bool controllerLocked = false;

        /// <summary>
        /// Wiring and drawing wait for Loaded because updateArcProperty needs ActualWidth and
        /// ActualHeight, which are zero before layout.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Lets the marker take keyboard focus on a press, so arrow keys tunnel through this
            // control's PreviewKeyDown while it is focused.
            this.markerImage.Focusable = true;

            this.MouseDown += RotaryKnob_MouseDown;
            this.MouseUp += RotaryKnob_MouseUp;
            this.MouseMove += RotaryKnob_MouseMove;
            this.MouseWheel += RotaryKnob_MouseWheel;

            this.PreviewKeyDown += RotaryKnob_PreviewKeyDown;
            this.PreviewKeyUp += RotaryKnob_PreviewKeyUp;

            // Paired with the removal in Unloaded so the shared monitor stops calling into a knob
            // that has left the tree.
            ThemeMonitor.GetInstance().changeEvent += RotaryKnob_changeEvent;

            this.progressArc.Stroke = new SolidColorBrush(progressColor);
            this.borderProgressArc.Stroke = new SolidColorBrush(progressBorderColor);

            updateTheme();
            updateArcProperty();
            // A zero delta draws whatever angle a property set before load, on the marker and
            // arcs, without raising rotationEvent.
            MakeRotation(0, false);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ThemeMonitor.GetInstance().changeEvent -= RotaryKnob_changeEvent;

            this.MouseDown -= RotaryKnob_MouseDown;
            this.MouseUp -= RotaryKnob_MouseUp;
            this.MouseMove -= RotaryKnob_MouseMove;
            this.MouseWheel -= RotaryKnob_MouseWheel;

            this.PreviewKeyDown -= RotaryKnob_PreviewKeyDown;
            this.PreviewKeyUp -= RotaryKnob_PreviewKeyUp;
        }

        private const double kMaxAngle = 360.0;
        private const double kMinAngle = 0.0;

        /// <summary>
        /// Limits are in degrees, and MakeRotation clamps every new angle into
        /// lowerLimit..upperLimit.
        /// </summary>
        private double upperLimit = kMaxAngle;
        private double lowerLimit = kMinAngle;
        private double angle = -0.0;

        /// <summary>
        /// True while a drag or an arrow key is in progress. During a drag it also means
        /// oldLocation holds the last pointer position.
        /// </summary>
        private bool moveAvailable = false;
        /// <summary>
        /// Number of steps in a full turn. The default of 10 gives 36 degrees per step.
        /// </summary>
        private double nTicks = 10;
        private Point oldLocation;
        private bool gestureEnabled = true;

        private Color progressColor = Constants.kEltarenColorLightBlue;
        private Color progressBorderColor = Constants.kEltarenColorLightBlueBorder;

        public RotaryKnob()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes a fraction of a full turn, so 0.5 caps the angle at 180 degrees. The current angle
        /// is not re-clamped until the next rotation.
        /// </summary>
        public double UpperLimit
        {
            set
            {
                this.upperLimit = kMaxAngle * value;
            }
        }

        public double Lowerimit
        {
            set
            {
                this.lowerLimit = kMaxAngle * value;
            }
        }

        /// <summary>
        /// The setter resets the angle to zero and then rotates by the value, so it acts as an
        /// absolute angle, clamped, with no rotationEvent.
        /// </summary>
        public double Angle
        {
            get { return this.angle; }
            set
            {
                this.angle = 0.0;
                MakeRotation(value, false);
            }
        }

        public double PercentAngle
        {
            get { var tmp = this.angle - kMinAngle; return tmp / kMaxAngle; }
            set
            {
                Console.WriteLine(value);
                this.angle = 0.0;
                MakeRotation(kMaxAngle * value, false);
            }
        }

        public int Ticks
        {
            get { return (int)this.nTicks; }
            set { this.nTicks = value; }
        }

        /// <summary>
        /// The getter rounds the angle to the nearest step: with 10 ticks, 100 degrees gives
        /// round(2.78) = 3. The setter places the knob exactly on a step, so Tick = 4 gives 144
        /// degrees, without notifying.
        /// </summary>
        public int Tick
        {
            get { return ComputeTick(this.angle); }
            set
            {
                this.angle = 0.0;
                MakeRotation(MinTick() * value, false);
            }
        }

        /// <summary>
        /// Raised only from user input (keys, wheel, or a drag that crosses a step), never from the
        /// property setters.
        /// </summary>
        public event RotaryKnobDidRotate rotationEvent;

        public Color ProgressColor
        {
            set
            {
                this.progressColor = value;
                this.progressArc.Stroke = new SolidColorBrush(this.progressColor);
            }
        }

        public Color ProgressBorderColor
        {
            set
            {
                this.progressBorderColor = value;
                this.borderProgressArc.Stroke = new SolidColorBrush(this.progressBorderColor);
            }
        }

        public bool IsControllerLocked
        {
            get { return this.controllerLocked; }
            set { this.controllerLocked = value; }
        }

        /// <summary>
        /// Disabling dims the control to half opacity. If the marker holds focus, it also releases
        /// mouse capture and focus, which stops a drag in progress because MouseMove acts only
        /// while the marker is captured.
        /// </summary>
        public bool IsGestureEnabled
        {
            get { return this.gestureEnabled; }
            set
            {
                this.gestureEnabled = value;
                if (this.gestureEnabled)
                {
                    this.Opacity = 1;
                }
                else
                {
                    this.Opacity = 0.5;
                    if (markerImage.IsFocused)
                    {
                        Mouse.Capture(null);
                        var scope = FocusManager.GetFocusScope(this.markerImage);
                        FocusManager.SetFocusedElement(scope, null);
                        Keyboard.ClearFocus();
                    }
                }
            }
        }

        /// <summary>
        /// Also true while an arrow key is held, because the key handlers set the same flag.
        /// </summary>
        public bool IsDragging()
        {
            return moveAvailable;
        }

        /// <summary>
        /// А1 is 7% of the width and sets the ring thickness. For a control 100 wide: А1 = 7, the
        /// images are 86 wide, borderArc has radius 43, and progressArc has radius 46.5 and
        /// thickness 7, so it fills 43 to 50. The thin border progress arc sits at 48.5. This runs
        /// only on Loaded, so later resizes keep these sizes.
        /// </summary>
        private void updateArcProperty()
        {
            double width = this.ActualWidth;
            double height = this.ActualHeight;

            double А1 = width / 2 * 0.14;
            double А2 = (width / 2) - (А1 / 2);

            this.backgroundImage.Width = width - 2 * А1;
            this.backgroundImage.Height = height - 2 * А1;

            this.markerImage.Width = this.backgroundImage.Width;
            this.markerImage.Height = this.backgroundImage.Height;

            this.borderArc.Center = new Point(width / 2, height / 2);
            this.borderArc.StrokeThickness = 2;
            this.borderArc.Radius = this.backgroundImage.Width / 2;

            this.progressArc.Center = new Point(width / 2, height / 2);
            this.progressArc.StrokeThickness = А1;
            this.progressArc.Radius = А2;

            this.borderProgressArc.Center = new Point(width / 2, height / 2);
            this.borderProgressArc.StrokeThickness = А1 * 0.1;
            this.borderProgressArc.Radius = А2 + 2;
        }

        /// <summary>
        /// aAngle is a delta in degrees. It is added to the stored angle and the result is clamped.
        /// </summary>
        private void MakeRotation(double aAngle, bool notify)
        {
            this.angle += aAngle;

            if (this.angle < lowerLimit) this.angle = lowerLimit;
            if (this.angle > upperLimit) this.angle = upperLimit;

            var rotate = new RotateTransform(this.angle);

            this.markerImage.RenderTransformOrigin = new Point(0.5, 0.5);
            this.markerImage.RenderTransform = rotate;

            // The arc start is 3π/2 plus the angle in radians, so 90 degrees gives 2π. SmallAngle
            // is true below 180 degrees and false from 180 up.
            if (this.angle != 0)
            {
                this.progressArc.StartAngle = (3 * (System.Math.PI / 2.0)) + ((this.angle * System.Math.PI) / 180.0);
                this.progressArc.SmallAngle = (this.angle < 180);
            }
            else
            {
                this.progressArc.StartAngle = 3 * (System.Math.PI / 2.0);
                this.progressArc.SmallAngle = true;
            }
            // The border arc copies the progress arc's values so the two stay aligned.
            this.borderProgressArc.StartAngle = this.progressArc.StartAngle;
            this.borderProgressArc.SmallAngle = this.progressArc.SmallAngle;

            if (notify) NotifyRotation();
        }

        private int ComputeTick(double anAngle)
        {
            return (int)Math.Round((anAngle - kMinAngle) / MinTick(), 0);
        }

        private double MinTick()
        {
            return RotaryKnob.kMaxAngle / this.nTicks;
        }

        private void NotifyRotation()
        {
            if (this.rotationEvent != null) this.rotationEvent(this);
        }

        /// <summary>
        /// Appends the theme string from ThemeMonitor to the resource names, so each theme needs
        /// its own pair of PNGs under /Resources.
        /// </summary>
        private void updateTheme()
        {
            string lColor = ThemeMonitor.GetInstance().stringCurrentTheme();

            this.backgroundImage.Source = new BitmapImage(new Uri("/Resources/rotary_knob_background" + lColor + ".png", UriKind.Relative));
            this.markerImage.Source = new BitmapImage(new Uri("/Resources/rotary_knob_wheel" + lColor + ".png", UriKind.Relative));
        }

        private void RotaryKnob_PreviewKeyUp(object source, KeyEventArgs e)
        {
            if ((e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down) &&
                gestureEnabled && !controllerLocked)
            {
                e.Handled = true;
                this.moveAvailable = false;
            }
        }

        /// <summary>
        /// Holding an arrow key relies on key repeat: each KeyDown moves exactly one step and
        /// notifies. Left and Down step down, Right and Up step up, and the tick checks stop steps
        /// past 0 or Ticks. Marking the event handled keeps the arrows from also moving focus.
        /// </summary>
        private void RotaryKnob_PreviewKeyDown(object source, KeyEventArgs e)
        {
            if ((e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down) &&
                gestureEnabled && !controllerLocked)
            {
                e.Handled = true;
                this.moveAvailable = true;

                if (e.Key == Key.Left || e.Key == Key.Down)
                {
                    if (this.Tick > 0) MakeRotation(-1 * MinTick(), true);
                }
                else
                {
                    if (this.Tick < this.nTicks) MakeRotation(MinTick(), true);
                }
            }
        }

        /// <summary>
        /// Each wheel event moves exactly one step whatever the size of Delta, and the sign of
        /// Delta picks the direction.
        /// </summary>
        private void RotaryKnob_MouseWheel(object source, MouseWheelEventArgs e)
        {
            if (gestureEnabled && !controllerLocked)
            {
                if (e.Delta < 0)
                {
                    if (Tick > 0) MakeRotation(-1 * MinTick(), true);
                }
                else
                {
                    if (Tick < nTicks) MakeRotation(MinTick(), true);
                }
            }
        }

        /// <summary>
        /// Ends a drag whether or not gestures are off or the knob is locked, so capture taken on a
        /// press is released.
        /// </summary>
        private void RotaryKnob_MouseUp(object source, MouseEventArgs e)
        {
            this.moveAvailable = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// The first move after a press only records the position. Later moves turn the knob by the
        /// angle between the lines from the centre to the previous and current pointer positions.
        /// </summary>
        private void RotaryKnob_MouseMove(object source, MouseEventArgs e)
        {
            if (gestureEnabled && !controllerLocked)
            {
                if (Mouse.Captured == this.markerImage)
                {
                    if (this.moveAvailable)
                    {
                        Point aPoint = Mouse.GetPosition(this);
                        Point aCenter = new Point(this.ActualWidth / 2, this.ActualHeight / 2);

                        double aSlope = (this.oldLocation.X - aCenter.X) / (this.oldLocation.Y - aCenter.Y);
                        double bSlope = (aPoint.X - aCenter.X) / (aPoint.Y - aCenter.Y);
                        // Applies tan(a - b) = (m1 - m2) / (1 + m1·m2) to the two slopes, and Atan
                        // returns the difference in radians.
                        double aAngle = Math.Atan((aSlope - bSlope) / (1 + aSlope * bSlope));

                        this.oldLocation = aPoint;

                        if ((-2 * Math.PI < aAngle) && (aAngle < 2 * Math.PI))
                        {
                            double newAngle = aAngle * 180 / Math.PI;
                            bool update = false;

                            // rotationEvent fires only when the move lands on a different rounded
                            // step. At 30 degrees with 10 ticks, a +10 move gives tick round(1.11)
                            // = 1, the same as round(0.83) = 1, so no event is raised.
                            int aTick = ComputeTick(this.angle + newAngle);

                            if (aTick != this.Tick) update = true;

                            MakeRotation(newAngle, update);
                        }
                    }
                    else
                    {
                        this.moveAvailable = true;
                        this.oldLocation = Mouse.GetPosition(this);
                    }
                }
            }
        }

        /// <summary>
        /// Capturing on the marker keeps move and up events coming here even after the pointer
        /// leaves the knob. Only gestures are checked here, not the lock.
        /// </summary>
        private void RotaryKnob_MouseDown(object source, MouseEventArgs e)
        {
            if (!gestureEnabled) return;

            this.markerImage.Focus();
            System.Windows.Input.Keyboard.Focus(this.markerImage);

            Mouse.Capture(this.markerImage);
        }

        private void RotaryKnob_changeEvent()
        {
            updateTheme();
        }
    }

}

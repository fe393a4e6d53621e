/*
 * Cancels screen scaling for its child: once loaded, it reads the device transform of its
 * presentation source and applies the inverse as a layout transform, so content renders at
 * physical pixel size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELTETO
{
    public class DpiDecorator : Decorator
    {
        public DpiDecorator()
        {
            Loaded += OnLoaded;
            Unloaded -= OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }
            var source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget != null)
            {
                Matrix m = source.CompositionTarget.TransformToDevice;
                // At 150% scaling M11 and M22 are 1.5, so the scale is about 0.667 each way.
                ScaleTransform dpiTransform = new ScaleTransform(1.0 / m.M11, 1.0 / m.M22);
                if (dpiTransform.CanFreeze)
                {
                    dpiTransform.Freeze();
                }
                LayoutTransform = dpiTransform;
            }
            
        }
    }
}

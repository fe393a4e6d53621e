/*
 * The constructor stores both coordinates once and the properties only read them back, so a point
 * never changes after creation.
 */
namespace DaldeLor.Logic
{
    /// <summary>
    /// Coppia di valori che comprendono un punto nel grafico del Bode
    /// </summary>
    public class BodePairValues
    {
        private double xV;

        private double yV;

        public BodePairValues(double xValue, double yValue)
        {
            xV = xValue;
            yV = yValue;
        }

        public double XValue
        {
            get { return xV; }
        }

        public double YValue
        {
            get { return yV; }
        }
    }
}

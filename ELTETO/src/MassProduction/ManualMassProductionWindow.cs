/*
 * Declares the closing callback, which passes the source object along.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELTETO.MassProduction
{
    public delegate void ManualMassProductionWindowClosing(object source);
}

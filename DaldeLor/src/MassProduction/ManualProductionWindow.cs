/*
 * Defines a void callback type that receives only its sender.
 */
namespace DaldeLor.MassProduction
{
    public delegate void ManualMassProductionWindowClosing(object source);
}

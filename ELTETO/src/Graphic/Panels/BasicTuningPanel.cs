/*
 * Declares parameterless closing callbacks, one for each tuning or routing panel, so each panel's
 * close can be handled on its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELTETO.Graphic.Panels
{
    public delegate void AnalogInputRoutingPanelClosingEvent();
    public delegate void AutoremotePanelClosingEvent();
    public delegate void BasicTuningPanelClosingEvent();
    public delegate void ToslinkInputRoutingPanelClosingEvent();
    public delegate void USBInputRoutingPanelClosingEvent();
}

/*
 * Declares the button state values, the scopes for a factory preset reset, and the callback
 * signatures for buttons, knobs, selectors, sliders and preset actions. Most handlers get the
 * sender as Object and must cast it to use it. A few are typed to the control class.
 */
using System;
using System.Windows;

namespace ELTETO.Graphic
{
    public enum ButtonState
    {
        NotSelected = 0,
        Selected = 1,
        Disabled = 2,
    }

    public enum PresetDefaultType
    {
        AnalogInputRouting = 0,
        USBInputRouting = 1,
        ToslinkInputRouting = 2,
        ChannelsConfiguration = 3,
        /// <summary>
        /// All covers every scope above, rather than one routing or configuration area. Its value,
        /// 4, comes right after the four single scopes.
        /// </summary>
        All = 4,
    }

    public delegate void BasicButtonClickEvent(BasicButton sender);
    public delegate void ChannelButtonSelection(ChannelButton sender);
    /// <summary>
    /// toSlotTag gives the destination slot as an integer tag.
    /// </summary>
    public delegate void PresetConfigurationCopyEvent(Object sender, int toSlotTag);
    public delegate void PresetDeleteFromDSPEvent(Object sender);
    public delegate void PresetExportEvent(Object sender, DaldeLor.CertificationCenter.Certificate certificate);
    public delegate void PresetFactoryConfigurationEvent(Object sender, PresetDefaultType type);
    public delegate void PresetImportEvent(Object sender);
    public delegate void PresetLoadFromDSPEvent(Object sender);
    public delegate void PresetSelectionEvent(Object sender);
    public delegate void PresetStoreToDSPEvent(Object sender, string ownerId);
    public delegate void RotaryKnobDidRotate(RotaryKnob sender);
    public delegate void RoundedButtonClickEvent(RoundedButton sender);
    public delegate void RoutingWeightValueChange(Object sender);

    public delegate void SelectorButtonDidChangeIndex(SelectorButton source, int index);
    /// <summary>
    /// This is the only signature that returns a value: the handler answers whether the item at
    /// index is enabled.
    /// </summary>
    public delegate Boolean SelectorButtonIsEnabletItemAtIndex(SelectorButton source, int index);
    
    public delegate void VerticalSliderArrowPressed(Object sender, System.Windows.Input.Key key);
    public delegate void VerticalSliderDidChangeSelection(Object sender);
    public delegate void VerticalSliderDidChangeValue(Object sender);
    /// <summary>
    /// type tells the handler which kind of crossover, from the library's xOverEnum, changed.
    /// </summary>
    public delegate void xOverSliderDidChangeValue(Object sender, DaldeLor.Logic.Filters.xOverEnum type);
}

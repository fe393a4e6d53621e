/*
 * Defines the three chart time-scale choices, one, three and five minutes, as an internal enum.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using ELTETO.Graphic.Panels;
using ELTETO.TabBar;

using DaldeLor;
using DaldeLor.Logic;
using DaldeLor.CertificationCenter;
using ELTETO.Graphic;
using ELTETO.MassProduction;
using GalaSoft.MvvmLight.Messaging;

namespace ELTETO
{
    /// <summary>
    /// The values are zero-based positions, not minute counts: Minute3 is 1 and Minute5 is 2.
    /// </summary>
    enum ScaleType
    {
        Minute1 = 0,
        Minute3 = 1,
        Minute5 = 2
    }
}

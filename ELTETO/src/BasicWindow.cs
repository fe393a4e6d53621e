/*
 * Declares a two-value start/stop switch and callback signatures for window closing and for
 * toggling a waiting animation.
 */
using System.Windows;
using System.Windows.Threading;

using DaldeLor;

namespace ELTETO
{
    public enum WaitingAnimation
    {
        AnimationStart = 0,
        AnimationStop = 1
    }

    public delegate void BasicWindowClosing();
    public delegate void CertificatesWindowDidClose();
    /// <summary>
    /// The handler receives AnimationStart or AnimationStop to pick the direction.
    /// </summary>
    public delegate void MainWindowWaitingBlockAnimation(WaitingAnimation animation);
}

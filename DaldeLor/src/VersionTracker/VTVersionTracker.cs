/*
 * Holds a shared tracker that polls the server on timers and raises trackerEvent with a state and
 * the remote version. SetTrackerParams must run before StartTracking because it creates both
 * timers; BeginTrackingVersion runs stop, set and start in order. The two timers share
 * CheckForUpdates: one fires ten seconds after starting and is switched off on its first tick, and
 * the other fires every interval. currentState carries over between checks, so an optional update
 * already reported is not reported again.
 */
using System.Timers;

namespace DaldeLor.VersionTracker
{
    public class VTVersionTracker
    {
        /// <summary>
        /// Written from timer callbacks, which run on thread-pool threads.
        /// </summary>
        public VTVersionTrackerState currentState = VTVersionTrackerState.VTVersionTrackerStateUnknown;

        private static VTVersionTracker instance = null;
        private string channelName;
        private string baseName;
        private double checkInterval;
        private System.Timers.Timer timer;
        private System.Timers.Timer firstTimer;

        public event VTVersionTrackerDelegate trackerEvent;

        /// <summary>
        /// Creates the shared instance on first call; the public constructor still allows separate
        /// ones.
        /// </summary>
        public static VTVersionTracker Tracker()
        {
            if (instance == null)
                instance = new VTVersionTracker();

            return instance;
        }

        /// <summary>
        /// Interval is in seconds. Earlier timers are stopped before new ones replace them. Always
        /// returns true.
        /// </summary>
        public static bool BeginTrackingVersion(string aChannelName, string aBaseName, double aTimeInterval)
        {
            if (instance == null)
                instance = new VTVersionTracker();

            instance.StopTracking();
            instance.SetTrackerParams(aChannelName, aBaseName, aTimeInterval);
            return instance.StartTracking();
        }

        public VTVersionTracker()
        {
            
        }

        public void SetTrackerParams(string aChannelName, string aBaseName, double aTimeInterval)
        {
            channelName = aChannelName;
            baseName = aBaseName;
            // Seconds to milliseconds: 60 becomes 60000; Timer.Interval rejects zero or negative
            // values with an exception.
            checkInterval = aTimeInterval * 1000;

            timer = new System.Timers.Timer();
            timer.Interval = checkInterval;
            timer.Elapsed += new ElapsedEventHandler(this.CheckForUpdates);

            firstTimer = new System.Timers.Timer();
            // Gives a first check after ten seconds instead of after a full interval.
            firstTimer.Interval = 10000;
            firstTimer.Elapsed += new ElapsedEventHandler(this.CheckForUpdates);

        }

        /// <summary>
        /// Throws if SetTrackerParams has not run, since both timers are null until then.
        /// </summary>
        public bool StartTracking()
        {
            timer.Start();
            firstTimer.Start();
            return true;
        }

        public bool StopTracking()
        {
            if (timer != null)
            {
                if (timer.Enabled)
                {
                    timer.Stop();
                    timer.Elapsed -= new ElapsedEventHandler(this.CheckForUpdates);
                }
            }

            // Read into a local because CheckForUpdates may set the field to null on another
            // thread.
            System.Timers.Timer first = firstTimer;
            if (first != null)
                first.Stop();

            return true;
        }

        private void CheckForUpdates(object source, ElapsedEventArgs e)
        {
            // The first tick disables the ten-second timer and drops it; AutoReset is on by
            // default, so otherwise it would repeat every ten seconds.
            System.Timers.Timer first = firstTimer;
            if (first != null)
            {
                if (first.Enabled)
                {
                    first.Enabled = false;
                    firstTimer = null;
                }
            }

            VTVersion local = VTVersion.CurrentLocalVersion();
            // A failed request gives null, which falls to the else branch and reports OK with a
            // null remote.
            VTVersion remote = VTVersion.LastestRemoteVersion(channelName, baseName);

            if (remote != null && local.CompareVersion(remote) == VTVersionComparition.VTVersionComparitionMinor)
            { 
                // Already Outdated and another optional version: no event. A mandatory version
                // sets Deprecated and raises the event on every tick.
                if (currentState == VTVersionTrackerState.VTVersionTrackerStateOutdated && !remote.versionMandatary)
                { // do nothing
                }
                else
                {
                    if (remote.versionMandatary)
                        currentState = VTVersionTrackerState.VTVersionTrackerStateDeprecated;
                    else
                        currentState = VTVersionTrackerState.VTVersionTrackerStateOutdated;

                    if (trackerEvent != null)
                        trackerEvent(currentState, remote);
                }
            }
            else
            {
                // Also reached when local is equal to or newer than remote.
                currentState = VTVersionTrackerState.VTVersionTrackerStateOK;

                if (trackerEvent != null)
                    trackerEvent(currentState, remote);
            }
        }
    }
}

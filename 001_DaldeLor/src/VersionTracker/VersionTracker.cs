namespace DaldeLor.VersionTracker
{
    public enum VTVersionComparition
    {
        VTVersionComparitionMinor = 0,
        VTVersionComparitionSame = 1,
        VTVersionComparitionGreater = 2
    }

    public delegate void VTVersionTrackerDelegate(VTVersionTrackerState state, VTVersion version);

    public enum VTVersionTrackerState
    {
        VTVersionTrackerStateUnknown = 0,
        VTVersionTrackerStateOK = 1,
        VTVersionTrackerStateOutdated = 2,
        VTVersionTrackerStateDeprecated = 3
    }
}

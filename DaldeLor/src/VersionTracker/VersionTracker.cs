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
        VTVersionTrackerStateDeprecated = 3,

        // Front-end names of the same values. The settings page hides its new-software notice
        // for hasNewVersion and finishCheck: the app has the newest version, or no check has
        // finished yet.
        VTVersionTrackerStateOk = VTVersionTrackerStateOK,
        VTVersionTrackerStateMandatory = VTVersionTrackerStateDeprecated,
        VTVersionTrackerStateOptional = VTVersionTrackerStateOutdated,
        hasNewVersion = VTVersionTrackerStateOK,
        finishCheck = VTVersionTrackerStateUnknown
    }
}

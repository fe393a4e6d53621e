using Xunit;

// The tests share the DSPDevice, Connector and settings singletons, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

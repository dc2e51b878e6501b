using Xunit;

// The library keeps global state (change events, log, mechanism selection): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

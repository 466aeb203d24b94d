using Xunit;

// The phone stand-in and the app's AppContext are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

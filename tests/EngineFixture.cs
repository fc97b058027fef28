using Xunit;

// The engine stand-in is one static frame loop: tests that drive it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

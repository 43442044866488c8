using Xunit;

// The engine, the network manager and the packer tables are process-wide, as in Unity: the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The bridge is one per process (NetRoot's managers, the host's globals): test classes that start it
// must not run at the same time, whatever collection they are in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

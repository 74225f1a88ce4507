// The CMS stand-in's ServiceLocator is one global per process, and several tests start a host that
// sets it: run the test classes one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

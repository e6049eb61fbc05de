// The tests bind fixed ports, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

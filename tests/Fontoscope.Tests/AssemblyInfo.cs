// The data layer, the MAUI stand-in and the stand-in service hold static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

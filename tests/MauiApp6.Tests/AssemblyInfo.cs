// The app's Essentials, Preferences and database are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

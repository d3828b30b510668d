// The app is one per process (Application.Current, Preferences, the main thread): tests that start it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

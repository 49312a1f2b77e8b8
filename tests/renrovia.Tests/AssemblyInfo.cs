// The tests share the program's process-wide state (Global, the settings, the working folder): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

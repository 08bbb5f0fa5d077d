using Xunit;

// The tests share the stand-ins, the process environment and the program's singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

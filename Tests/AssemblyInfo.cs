using Xunit;

// The tests share one registry (under the HOME that the test command gives them), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

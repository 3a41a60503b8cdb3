// The tests drive Windows Forms windows, which share one message loop: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

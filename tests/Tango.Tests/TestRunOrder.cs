using Xunit;

// The job tests run the program in processes of their own and type into it as a user would; run
// one test at a time so that no program waits for the CPU while its typed lines go by.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

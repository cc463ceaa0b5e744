using Xunit;

// The job tests run the program in processes of their own and type into it as a user would; two
// at a time at most, so that no program waits long for the CPU while its typed lines go by.
[assembly: CollectionBehavior(MaxParallelThreads = 2)]

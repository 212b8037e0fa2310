using Xunit;

// The framework keeps its types info, security system and the ticket date range in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

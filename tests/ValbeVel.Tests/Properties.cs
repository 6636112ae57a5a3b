using Xunit;

// Xamarin.Forms keeps its platform, DependencyService and Application in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

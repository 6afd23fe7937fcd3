namespace DRATETIX.Portable.Helpers
{
    /// <summary>
    /// Base of the view models and bindable models: SetProperty and OnPropertyChanged come from
    /// MvvmHelpers.
    /// </summary>
    public class ObservableObject : MvvmHelpers.ObservableObject
    {
    }
}

namespace DRATETIX.Portable.Renderers
{
    using Xamarin.Forms;
    /// <summary>
    /// Picker renderer.
    /// </summary>
    public class PickerRenderer : Picker
    {
    }
}

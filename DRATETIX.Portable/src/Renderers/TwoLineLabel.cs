namespace DRATETIX.Portable.Renderers
{
    using Xamarin.Forms;
    /// <summary>
    /// Label with two line length.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.Label" />
    public class TwoLineLabel : Label
    {

    }
}

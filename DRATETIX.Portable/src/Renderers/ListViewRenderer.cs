/*
 * Declares an empty ListView subclass that adds no behavior of its own.
 */
namespace DRATETIX.Portable.Renderers
{
    public class ListViewRenderer : Xamarin.Forms.ListView
    {
    }
}

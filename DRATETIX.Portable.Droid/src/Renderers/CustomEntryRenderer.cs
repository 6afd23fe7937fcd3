/*
 * Renders CustomEntry with a gray outlined background and vertically centred text. It maps the
 * element's ReturnKeyType to an Android IME action through GetValueFromDescription and labels the
 * key with the enum name. For Next and Done it wires the editor action to OnNext or DoneCommand.
 * After property changes it moves the caret to the end of the text, and it re-derives the IME
 * settings when ReturnKeyType changes.
 */
using Android.Content;
using DRATETIX.Portable;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using EditorActionEventArgs = Android.Widget.TextView.EditorActionEventArgs;
using System.ComponentModel;
using Android.Text;

[assembly: Xamarin.Forms.ExportRenderer (typeof (CustomEntry), typeof (CustomEntryRenderer))]
namespace DRATETIX.Portable.Droid.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged (ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged (e);

            if (this.Control != null && e.NewElement != null)
            {
                Control.SetBackgroundColor (Android.Graphics.Color.Transparent);
                var gd = new Android.Graphics.Drawables.ShapeDrawable (new Android.Graphics.Drawables.Shapes.RectShape ());
                gd.Paint.Color = Xamarin.Forms.Color.Gray.ToAndroid ();
                gd.Paint.SetStyle (Android.Graphics.Paint.Style.Stroke);
                Control.Background = gd;

                Control.Gravity = Android.Views.GravityFlags.CenterVertical;

                var entryExt = e.NewElement as CustomEntry;
                // Finds the ImeAction member whose name or Description equals the ReturnKeyType
                // name, so Next gives ImeAction.Next; that value also serves as the action id for
                // the label.
                Control.ImeOptions = entryExt.ReturnKeyType.GetValueFromDescription ();
                Control.SetImeActionLabel (entryExt.ReturnKeyType.ToString (), Control.ImeOptions);
                // Only Next and Done get a handler; any other value sets the key label and options
                // but reacts to no editor action.
                switch (entryExt.ReturnKeyType)
                {
                    case ReturnKeyTypes.Next:

                        Control.EditorAction += (object sender, EditorActionEventArgs ev) =>
                        {
                            entryExt.OnNext();
                        };

                        break;
                    case ReturnKeyTypes.Done:

                        Control.EditorAction += (object sender, EditorActionEventArgs ev) =>
                        {
                            entryExt.DoneCommand?.Execute(null);
                        };

                        break;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);


            // Keeps the caret at the end of the text after a property change, except while the user is editing the text.
            if (e.PropertyName != Xamarin.Forms.Entry.TextProperty.PropertyName || !Control.IsFocused)
                Control.SetSelection(Control.Text.Length);

            // Re-derives ImeOptions and the label the same way as OnElementChanged; the
            // EditorAction handlers attached there stay as they were.
            if (e.PropertyName == "ReturnKeyType")
            {
                var entryExt = sender as CustomEntry;
                Control.ImeOptions = entryExt.ReturnKeyType.GetValueFromDescription();
                Control.SetImeActionLabel(entryExt.ReturnKeyType.ToString(), Control.ImeOptions);
            }
        }

    }
}

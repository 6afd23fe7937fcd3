/*
 * Maps a ReturnKeyTypes value to Android's ImeAction by reflection over ImeAction's fields. A
 * field with a Description attribute matches when that description equals the value's name; any
 * other field matches by its own name, so Done finds ImeAction.Done. A value that matches no field
 * throws NotSupportedException.
 */
using System;
using System.ComponentModel;
using Android.Views.InputMethods;
using DRATETIX.Portable.CustomControls;


namespace DRATETIX.Portable.Droid.Renderers
{
    public static class EnumExtensions
    {
        public static ImeAction GetValueFromDescription(this ReturnKeyTypes value)
        {
            var type = typeof (ImeAction);

            if (!type.IsEnum)
                throw new InvalidOperationException();

            foreach (var field in type.GetFields())
            {
                var attribte = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attribte != null)
                {
                    if (attribte.Description == value.ToString())
                        return (ImeAction)field.GetValue(null);
                }
                else
                {
                    if (field.Name == value.ToString())
                        return (ImeAction)field.GetValue(null);
                }
            }

            throw new NotSupportedException(string.Format("Not supported on Android: {0}", value));
        }
    }
}

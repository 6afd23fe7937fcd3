/*
 * Two string properties, Text and Description, that start empty and are written through the base
 * class's SetProperty.
 */
namespace DRATETIX.Portable.Models
{
	public class Item : BaseDataObject
	{
		string text = string.Empty;
		public string Text
		{
			get { return text; }
			set { SetProperty(ref text, value); }
		}

		string description = string.Empty;
		public string Description
		{
			get { return description; }
			set { SetProperty(ref description, value); }
		}
	}
}

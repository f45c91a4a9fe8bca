/*
 * Picks a data template by the item's exact runtime type, with the templates listed as XAML
 * content; a derived type does not match a base DataType.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Valvofen.Client.Base.XAML
{
	[ContentProperty("Templates")]
	public class CustomDataTemplateSelector : DataTemplateSelector
	{
		public Collection<DataTemplate> Templates { get; set; } = new Collection<DataTemplate>();

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			foreach (var template in Templates)
			{
				if (template.DataType == item?.GetType()) return template;
			}
			// With no match, the first template is returned, or null when there are none.
			return Templates.FirstOrDefault();
		}
	}
}

/*
 * Menu helpers that append at the end, using Count as the insert index.
 */
using Ascon.Pilot.SDK.Menu;
using System.Linq;

namespace Valvofen.Client.Base.Extensions
{
    public static class IMenuBuilderExtension
    {
        public static void AddSeparatorIfNot(this IMenuBuilder builder)
        {
            // No separator is added when the last item is named "Separator". An empty menu gets
            // one, because LastOrDefault returns null there.
            if (!"Separator".Equals(builder.ItemNames.LastOrDefault()))
            {
                builder.AddSeparator(builder.Count);
            }
        }

        public static IMenuItemBuilder AddItem(this IMenuBuilder builder, string name)
        {
            return builder.AddItem(name, builder.Count);
        }
    }
}

/*
 * Toolbar helpers that append at the end, using Count as the insert index.
 */
using Ascon.Pilot.SDK.Toolbar;
using System.Linq;

namespace Valvofen.Client.Base.Extensions
{
    public static class IToolbarBuilderExtension
    {
        public static void AddSeparatorIfNot(this IToolbarBuilder builder)
        {
            // No separator is added when the last item is named "tbiSeparator". An empty toolbar
            // gets one, because LastOrDefault returns null there.
            if (!"tbiSeparator".Equals(builder.ItemNames.LastOrDefault()))
            {
                builder.AddSeparator(builder.Count);
            }
        }

        public static IToolbarButtonItemBuilder AddButtonItem(this IToolbarBuilder builder, string name)
        {
            return builder.AddButtonItem(name, builder.Count);
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// Helpers for the XAML pages: localising and tooltips as extensions of any element, the
    /// overview of a page's access keys, and tooltips for list items too wide for their list.
    /// </summary>
    public static class XamlHelper
    {
        /// <summary>
        /// Gives the element the text of its x:Uid, as ResourceLibrary.Localise does.
        /// </summary>
        public static void Localise(this FrameworkElement element)
        {
            ResourceLibrary.Localise(element);
        }

        /// <summary>
        /// Sets the tooltip with the default delay, as Reports.SetToolTip does.
        /// </summary>
        public static void SetToolTip(this FrameworkElement element, string text)
        {
            Reports.SetToolTip(element, text);
        }

        /// <summary>
        /// Shows the access keys (the letter after '_') of every text in the page, one per line and
        /// sorted by key. A key used by more than one text is marked with "!!", so clashes show at
        /// a glance. The pages call it on any double click, which lists use too, so it acts only in
        /// debug mode (-d), where translations are checked.
        /// </summary>
        public static void GatherHotkeys(FrameworkElement page)
        {
            if (!Reports.DebugMode)
            {
                return;
            }
            var keys = new List<KeyValuePair<char, string>>();
            CollectHotkeys(page, keys);

            var sb = new StringBuilder();
            foreach (var group in keys.GroupBy(k => char.ToUpper(k.Key)).OrderBy(g => g.Key))
            {
                foreach (var key in group)
                {
                    sb.AppendLine((group.Count() > 1 ? "!! " : "") + "Alt+" + group.Key + "\t" + key.Value.Replace("_", ""));
                }
            }
            Reports.Info(sb.ToString());
        }

        private static void CollectHotkeys(object node, List<KeyValuePair<char, string>> keys)
        {
            // Labels, buttons and boxes with a plain string hold the key in their content; boxes
            // with an AccessText child hold it in that child, which the walk reaches below.
            string text = node is AccessText ? (node as AccessText).Text : (node as ContentControl)?.Content as string;
            if (text != null)
            {
                // "__" stands for a literal underscore.
                int i = text.IndexOf('_');
                while (i >= 0 && i + 1 < text.Length && text[i + 1] == '_')
                {
                    i = text.IndexOf('_', i + 2);
                }
                if (i >= 0 && i + 1 < text.Length)
                {
                    keys.Add(new KeyValuePair<char, string>(text[i + 1], text));
                }
            }

            if (node is DependencyObject)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(node as DependencyObject))
                {
                    CollectHotkeys(child, keys);
                }
            }
        }

        /// <summary>
        /// Gives each item whose text is wider than the list a tooltip with the whole text. The
        /// items must be realised, so this is called once the list is loaded.
        /// </summary>
        public static void AddTruncationTip(ListBox list)
        {
            foreach (object item in list.Items)
            {
                var container = item as ListBoxItem ?? list.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                string text = container?.Content?.ToString();
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, container.FlowDirection,
                    new Typeface(container.FontFamily, container.FontStyle, container.FontWeight, container.FontStretch),
                    container.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(container).PixelsPerDip);
                // The space left beside the vertical scroll bar and the item's padding.
                double room = list.ActualWidth - SystemParameters.VerticalScrollBarWidth - container.Padding.Left - container.Padding.Right;
                if (formatted.Width > room)
                {
                    container.ToolTip = text;
                }
            }
        }
    }
}

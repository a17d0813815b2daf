// Replacement for the maker's HD-Common library: puts localized texts and theme colours on controls.
namespace BrilaLix.Common
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public static class BrilaLixUIBinding
    {
        private static readonly Dictionary<string, Color> sColors = new Dictionary<string, Color>
        {
            { "ContextMenuItemBackgroundHoverColor", Color.FromRgb(0xE5, 0xF1, 0xFB) },
            { "ContextMenuItemForegroundColor", Color.FromRgb(0x20, 0x20, 0x20) },
            { "ContextMenuItemForegroundDimDimColor", Color.FromRgb(0x90, 0x90, 0x90) }
        };

        /// <summary>
        /// Sets the text block's text to the localized text of key, followed by suffix.
        /// </summary>
        public static void Bind(TextBlock textBlock, string key, string suffix = "")
        {
            textBlock.Text = LocaleStrings.GetLocalizedString(key) + suffix;
        }

        /// <summary>
        /// Sets property to the localized text of key; a text that is no key yields itself.
        /// </summary>
        public static void Bind(DependencyObject element, string key, DependencyProperty property)
        {
            element.SetValue(property, LocaleStrings.GetLocalizedString(key, false));
        }

        public static void BindColor(DependencyObject element, DependencyProperty property, string colorKey)
        {
            element.SetValue(property, new SolidColorBrush(sColors[colorKey]));
        }
    }
}

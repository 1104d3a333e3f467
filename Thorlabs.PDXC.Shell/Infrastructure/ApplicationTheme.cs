/*
 * Writes font and colour values into the global Telerik Material and Fluent palettes. The font
 * setters set Segoe UI. Each colour-style setter writes four palette colours, chosen from a fixed
 * light and dark pair and parsed from #AARRGGBB strings. RibbonButtonHelper defines an attached
 * ImageSource property that a ribbon style can read from a button.
 */
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Thorlabs.PDXC.Shell.Infrastructure
{
    /// <summary>
    /// Sets the font and the dark or light colours of the Material and Fluent palettes. The
    /// style can also be passed as its number (0 Light, 1 Dark).
    /// </summary>
    public static class ApplicationTheme
    {
        public enum MaterialColorStyle
        {
            Light = 0,
            Dark = 1
        }

        public enum FluentColorStyle
        {
            Light = 0,
            Dark = 1
        }

        public static void SetMaterialFontFamily()
        {
            MaterialPalette.Palette.FontFamily = new FontFamily("Segoe UI");
        }

        public static void SetFluentFontFamily()
        {
            FluentPalette.Palette.FontFamily = new FontFamily("Segoe UI");
        }

        public static void SetMaterialColorStyle(int style)
        {
            // The cast does not check the number, so any value other than 1, such as 2 or -1, is
            // not Dark and gets the light colours.
            SetMaterialColorStyle((MaterialColorStyle)style);
        }

        public static void SetMaterialColorStyle(MaterialColorStyle style)
        {
            bool dark = style == MaterialColorStyle.Dark;
            MaterialPalette.Palette.MainColor = Color(dark ? "#FF252525" : "#FFFFFFFF");
            MaterialPalette.Palette.PrimaryColor = Color(dark ? "#FF0D0D0D" : "#FFFAFAFA");
            MaterialPalette.Palette.MarkerColor = Color(dark ? "#FFFFFFFF" : "#FF000000");
            MaterialPalette.Palette.IconColor = Color(dark ? "#FFF2F2F2" : "#FF000000");
        }

        public static void SetFluentColorStyle(int style)
        {
            // As with Material, only 1 selects the dark colours; every other number gives the
            // light ones.
            SetFluentColorStyle((FluentColorStyle)style);
        }

        public static void SetFluentColorStyle(FluentColorStyle style)
        {
            bool dark = style == FluentColorStyle.Dark;
            FluentPalette.Palette.MainColor = Color(dark ? "#33FFFFFF" : "#33000000");
            FluentPalette.Palette.PrimaryBackgroundColor = Color(dark ? "#FF0D0D0D" : "#FFFFFFFF");
            FluentPalette.Palette.MarkerColor = Color(dark ? "#FFFFFFFF" : "#FF000000");
            FluentPalette.Palette.IconColor = Color(dark ? "#CCFFFFFF" : "#CC000000");
        }

        private static Color Color(string value)
        {
            // ColorConverter throws FormatException for a string it cannot parse, so every literal
            // above must keep the #AARRGGBB form.
            return (Color)ColorConverter.ConvertFromString(value);
        }
    }

    /// <summary>
    /// The small image a ribbon button shows when the ribbon is drawn small.
    /// </summary>
    public static class RibbonButtonHelper
    {
        /// <summary>
        /// No metadata is given, so the default is null, and a button with no small image set
        /// returns null.
        /// </summary>
        public static readonly DependencyProperty AttachedSmallImageProperty = DependencyProperty.RegisterAttached(
            "AttachedSmallImage", typeof(ImageSource), typeof(RibbonButtonHelper));

        public static ImageSource GetAttachedSmallImage(DependencyObject button) => (ImageSource)button.GetValue(AttachedSmallImageProperty);

        public static void SetAttachedSmallImage(DependencyObject button, ImageSource image) => button.SetValue(AttachedSmallImageProperty, image);
    }
}

// Stand-in for the Telerik theme palettes: the colours, sizes and opacities a theme draws with.
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class MaterialPalette
    {
        public static MaterialPalette Palette { get; } = new MaterialPalette();

        public double FontSizeS { get; set; }
        public double FontSize { get; set; }
        public double FontSizeL { get; set; }
        public FontFamily FontFamily { get; set; }
        public Color AccentNormalColor { get; set; }
        public Color AccentHoverColor { get; set; }
        public Color AccentPressedColor { get; set; }
        public Color DividerColor { get; set; }
        public Color IconColor { get; set; }
        public Color MainColor { get; set; }
        public Color MarkerColor { get; set; }
        public Color ValidationColor { get; set; }
        public Color ComplementaryColor { get; set; }
        public Color AlternativeColor { get; set; }
        public Color MarkerInvertedColor { get; set; }
        public Color PrimaryColor { get; set; }
        public Color PrimaryNormalColor { get; set; }
        public Color PrimaryFocusColor { get; set; }
        public Color PrimaryHoverColor { get; set; }
        public Color PrimaryPressedColor { get; set; }
        public Color RippleColor { get; set; }
        public Color ReadOnlyBackgroundColor { get; set; }
        public Color ReadOnlyBorderColor { get; set; }
        public double PrimaryOpacity { get; set; }
        public double SecondaryOpacity { get; set; }
        public double DisabledOpacity { get; set; }
        public double DividerOpacity { get; set; }
    }

    public class FluentPalette
    {
        public static FluentPalette Palette { get; } = new FluentPalette();

        public double FontSizeS { get; set; }
        public double FontSize { get; set; }
        public double FontSizeL { get; set; }
        public FontFamily FontFamily { get; set; }
        public Color AccentColor { get; set; }
        public Color AccentFocusedColor { get; set; }
        public Color AccentMouseOverColor { get; set; }
        public Color AccentPressedColor { get; set; }
        public Color AlternativeColor { get; set; }
        public Color BasicColor { get; set; }
        public Color BasicSolidColor { get; set; }
        public Color ComplementaryColor { get; set; }
        public Color IconColor { get; set; }
        public Color MainColor { get; set; }
        public Color MarkerColor { get; set; }
        public Color MarkerInvertedColor { get; set; }
        public Color MarkerMouseOverColor { get; set; }
        public Color MouseOverColor { get; set; }
        public Color PressedColor { get; set; }
        public Color PrimaryBackgroundColor { get; set; }
        public Color PrimaryColor { get; set; }
        public Color PrimaryMouseOverColor { get; set; }
        public Color ReadOnlyBackgroundColor { get; set; }
        public Color ReadOnlyBorderColor { get; set; }
        public Color ValidationColor { get; set; }
        public double DisabledOpacity { get; set; }
        public double InputOpacity { get; set; }
        public double ReadOnlyOpacity { get; set; }
    }
}

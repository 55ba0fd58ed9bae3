/*
 * Groups the icon, label, line and fill styles attached to one placemark.
 */
namespace BellaRia.KML
{
    public class Style
    {
        public IconStyle IconStyle;

        public LabelStyle LabelStyle;

        public LineStyle LineStyle;

        public PolyStyle PolyStyle;
    }
}

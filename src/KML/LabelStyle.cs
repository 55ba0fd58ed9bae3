/*
 * Label text styling for a placemark, serialized by its public field names.
 */
namespace BellaRia.KML
{
    public class LabelStyle
    {
        public string color;
        public string colorMode;
        public double scale;
    }
}

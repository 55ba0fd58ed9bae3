/*
 * One named map feature, drawn through its Point or its LineString.
 */
namespace BellaRia.KML
{
    public class Placemark
    {
        public string name;
        public string description;
        public Style Style;
        public Point Point;
        public LineString LineString;
    }
}

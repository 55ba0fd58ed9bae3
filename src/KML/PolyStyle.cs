/*
 * Fill color for the extruded area drawn beneath a line.
 */
namespace BellaRia.KML
{
    public class PolyStyle
    {
        public string color;
    }
}

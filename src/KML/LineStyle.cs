/*
 * Color and pixel width of a drawn KML line, serialized as elements.
 */
namespace BellaRia.KML
{
    public class LineStyle
    {
        public string color;
        public int width;
    }
}

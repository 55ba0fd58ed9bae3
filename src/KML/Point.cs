/*
 * A single position held as one longitude,latitude,altitude coordinate string.
 */
namespace BellaRia.KML
{
    public class Point
    {
        public string altitudeMode;
        public string coordinates;
    }
}

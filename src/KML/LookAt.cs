/*
 * Camera target position and altitude mode for a serialized KML document.
 */
namespace BellaRia.KML
{
    public class LookAt
    {
        public double longitude;
        public double latitude;
        public double altitude;
        public string altitudeMode;
    }
}

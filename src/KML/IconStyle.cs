namespace BellaRia.KML
{
    /// <summary>
    /// Icon look of a placemark; colour is aabbggrr, heading in degrees. Fields are in KML order.
    /// </summary>
    public class IconStyle
    {
        public string color;
        public string colorMode;
        public double scale;
        public double heading;
        public Icon Icon;
        public hotSpot hotSpot;
    }
}

/*
 * Target and refresh settings that a network link uses to reload content.
 */
namespace BellaRia.KML
{
    public class Link
    {
        public string href;
        public string refreshMode;
        public string refreshInterval;
    }
}

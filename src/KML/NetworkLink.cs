/*
 * Wraps a Link so that a document can reload another KML file on an interval.
 */
namespace BellaRia.KML
{
    public class NetworkLink
    {
        public Link Link;
    }
}

using System;

namespace BellaRia.Bgl
{
    /**
     * Helper section that collects holding procedure and station
     * information
     */
    public class RouteSection
    {
        public byte routeType;
        public String routeIdent;
        public String previousIdent;
        public String nextIdent;

        /// <summary>
        /// Fields are filled in by the caller after construction.
        /// </summary>
        public RouteSection() { }
    }
}

/*
 * Holds separate lists of offline models for helicopters, military planes and GA planes, plus
 * virtual helipads; the empty constructor leaves all four lists null.
 */
using System.Collections.Generic;

namespace BellaRia.OfflineTraffic
{
    public class OfflineModelDB
    {
        public List<OfflineModel> helicopters;
        public List<OfflineModel> militaryplanes;
        public List<OfflineModel> gaplanes;
        public List<VirtualHelipad> virtualHelipads;

        public OfflineModelDB()
        {
        }
    }
}

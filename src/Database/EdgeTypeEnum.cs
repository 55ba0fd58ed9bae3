namespace BellaRia.Database
{
    /// <summary>
    /// Types of taxi paths (Edge.Type, taxiwayLink.type) as the scenery gives them.
    /// </summary>
    public enum EdgeTypeEnum
    {
        NONE = 0,
        TAXI = 1,
        RUNWAY = 2,
        PARKING = 3,
        PATH = 4,
        CLOSED = 5,
        VEHICLE = 6
    }
}

namespace BellaRia
{
    /// <summary>
    /// A conflict between the taxi routes of two aircraft. Kept in the aircraft's conflict
    /// lists; it carries no data yet.
    /// </summary>
    public class TaxiRouteConflict
    {
    }
}

namespace BellaRia.Bgl
{
    /// <summary>
    /// Base of the records read from the data of a BGL subsection (airports, waypoints, approaches).
    /// </summary>
    public class SubSectionData
    {
        public SubSectionData()
        {
        }
    }
}

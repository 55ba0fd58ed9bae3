namespace BellaRia.KML
{
    /// <summary>
    /// Image of an icon style, given by URL.
    /// </summary>
    public class Icon
    {
        public string href;
    }
}

namespace BellaRia.ConfigFiles
{
    /// <summary>
    /// A view category of the simulator's cameras (the "Category" key of its camera
    /// definitions), in the order the view mode key cycles through them.
    /// </summary>
    public class Category
    {
        /// <summary>Category name as written in the cfg file, e.g. "Cockpit".</summary>
        public string catName;
        /// <summary>True when no camera of the category takes part in view cycling.</summary>
        public bool cycleHidden;

        public Category(string catName, bool cycleHidden)
        {
            this.catName = catName;
            this.cycleHidden = cycleHidden;
        }
    }
}

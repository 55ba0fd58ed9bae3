using System.Drawing;

namespace BellaRia.Properties
{
    /// <summary>
    /// The images the forms name. The art is not part of the sources, so each one is a blank
    /// placeholder bitmap of the size the control shows it at, made in code.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// A new transparent bitmap per call, as a resource property hands out a new copy on
        /// every access.
        /// </summary>
        private static Bitmap Blank(int width, int height)
        {
            return new Bitmap(width, height);
        }

        /// <summary>connection state: not connected to the simulator</summary>
        internal static Bitmap arkearth_fix { get { return Blank(48, 48); } }

        /// <summary>connection state: connected to the simulator</summary>
        internal static Bitmap arkearth_e0 { get { return Blank(48, 48); } }

        internal static Bitmap Arrow_up { get { return Blank(32, 32); } }
        internal static Bitmap Arrow_down { get { return Blank(32, 32); } }
        internal static Bitmap Arrow_left { get { return Blank(32, 32); } }
        internal static Bitmap Arrow_right { get { return Blank(32, 32); } }

        /// <summary>model database in use: the user's custom mapping</summary>
        internal static Bitmap ModelDb_Custom { get { return Blank(120, 40); } }
        internal static Bitmap ModelDb_MT6 { get { return Blank(120, 40); } }
        internal static Bitmap ModelDb_UT2 { get { return Blank(120, 40); } }
        internal static Bitmap ModelDb_WOAI { get { return Blank(120, 40); } }
        internal static Bitmap ModelDb_UTL { get { return Blank(120, 40); } }
        internal static Bitmap ModelDb_BVAI { get { return Blank(120, 40); } }
        internal static Bitmap ModelDb_FLAI { get { return Blank(120, 40); } }
        internal static Bitmap ModelDb_AIGAIM { get { return Blank(120, 40); } }
    }
}

namespace BellaRia.RunwayCam
{
    /// <summary>
    /// A simulator camera (observer) placed at a fixed point. The simulator knows it by szName,
    /// so the name is its identity. Saved in the profile, hence public fields and a parameterless
    /// constructor.
    /// </summary>
    public class Observer
    {
        /// <summary>Name of the observer in the simulator; unique.</summary>
        public string szName;
        /// <summary>Camera position (altitude in ft) and heading in degrees true.</summary>
        public GeoLocation ownLoc;
        /// <summary>Field of view in degrees, 1..80.</summary>
        public double foV = 45;
        /// <summary>Horizontal part of the aspect ratio.</summary>
        public double hAspect = 16;
        /// <summary>Vertical part of the aspect ratio.</summary>
        public double vAspect = 9;
        /// <summary>Object the camera tracks; 0 (SIMCONNECT_OBJECT_ID_USER) is the user aircraft.</summary>
        public uint targetId;
        /// <summary>Object the camera is attached to; 0 for none.</summary>
        public uint attachedToId;

        /// <summary>
        /// For the XML reader.
        /// </summary>
        public Observer()
        {
        }

        /// <summary>
        /// An observer named szName at ownLoc.
        /// </summary>
        public Observer(string szName, GeoLocation ownLoc)
        {
            this.szName = szName;
            this.ownLoc = ownLoc;
        }

        /// <summary>
        /// The name, as shown in the camera list.
        /// </summary>
        public override string ToString()
        {
            return szName;
        }

        /// <summary>
        /// Observers are equal when their names are.
        /// </summary>
        public override bool Equals(object obj)
        {
            Observer other = obj as Observer;
            return other != null && string.Equals(szName, other.szName);
        }

        /// <summary>
        /// Hash of the name.
        /// </summary>
        public override int GetHashCode()
        {
            return szName == null ? 0 : szName.GetHashCode();
        }
    }
}

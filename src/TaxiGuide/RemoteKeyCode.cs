/*
 * Parses a remote request of three colon-separated parts into an action code and index; any other
 * part count leaves both at 0, which InputDialog treats as a list request.
 */
using System;

namespace BellaRia.TaxiGuide
{
    public class RemoteKeyCode
    {
        public int actionCode;
        public int availableIndex;

        public RemoteKeyCode(string request)
        {
            // request format is "prefix:actionCode:availableIndex"
            String[] args = request.Split(':');
            if (args.Length == 3)
            {
                // A part that is not an integer makes int.Parse throw FormatException.
                actionCode = int.Parse(args[1]);
                availableIndex = int.Parse(args[2]);
            }
        }
    }
}

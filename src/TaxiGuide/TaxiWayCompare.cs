/*
 * Orders edges for the link lists. When both names are empty, the edge whose connected node lies
 * nearer the reference location comes first. A named edge comes before an unnamed one, and among
 * named edges ordinary taxiway names come before names containing GATE or PARK. Within each group
 * names are compared naturally by letters, then by number. CompareByDistance and
 * CompareByNumberThenLetters are public alternatives that Compare never calls.
 */
using BellaRia.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BellaRia.TaxiGuide
{
    public class TaxiWayCompare : IComparer<Edge>
    {
        private GeoLocation refLoc;

        public TaxiWayCompare(GeoLocation refLoc)
        {
            this.refLoc = refLoc;
        }

        /// <summary>
        /// Null and empty names count alike, since every test uses IsNullOrEmpty.
        /// </summary>
        public int Compare(Edge e1, Edge e2)
        {

            if (String.IsNullOrEmpty(e1.TaxiWayName) && String.IsNullOrEmpty(e2.TaxiWayName))
            {
                // Locations 
                double Distance1 = GeoCalc.distanceFeet(refLoc, e1.ConnectedNode.Point);
                double Distance2 = GeoCalc.distanceFeet(refLoc, e2.ConnectedNode.Point);
                return Distance1.CompareTo(Distance2);
            }

            // A named GATE or PARK entry also sorts before an unnamed link, mirroring the case
            // below that returns 1.
            if (!String.IsNullOrEmpty(e1.TaxiWayName) && String.IsNullOrEmpty(e2.TaxiWayName))
            {
                // Named one is preferred
                if (e1.TaxiWayName.Contains("GATE") || e1.TaxiWayName.Contains("PARK"))
                {
                    return -1;
                }
                return -1;
            }

            if (String.IsNullOrEmpty(e1.TaxiWayName) && !String.IsNullOrEmpty(e2.TaxiWayName))
            {
                return 1;
            }
            // Both are names

            if (e1.TaxiWayName.Contains("GATE") || e1.TaxiWayName.Contains("PARK"))
            {
                if (e2.TaxiWayName.Contains("GATE") || e2.TaxiWayName.Contains("PARK"))
                {
                    return CompareStringsNatural(e1.TaxiWayName, e2.TaxiWayName);
                }
                // e1 is a gate or park and e2 an ordinary taxiway, so e1 sorts after it.
                return 1; // Named is preferred to gates/parks
            }

            if (e2.TaxiWayName.Contains("GATE") || e2.TaxiWayName.Contains("PARK"))
            {
                return -1; // Named is preferred to gates/parks
            }

            return CompareStringsNatural(e1.TaxiWayName, e2.TaxiWayName);
        }

        public int CompareByDistance(Edge e1, Edge e2)
        {
            // Locations 
            double Distance1 = GeoCalc.distanceFeet(refLoc, e1.ConnectedNode.Point);
            double Distance2 = GeoCalc.distanceFeet(refLoc, e2.ConnectedNode.Point);
            return Distance1.CompareTo(Distance2);
        }

        /// <summary>
        /// Splits each name into its leading non-digits and the rest, compares the numbers first
        /// and the letters only when those are equal; "B3" sorts before "A12" since 3 &lt; 12.
        /// </summary>
        public int CompareByNumberThenLetters(Edge e1, Edge e2)
        {
            string key1 = e1.TaxiWayName;
            string key2 = e2.TaxiWayName;

            // Split each name into alphabetic and numeric parts
            string stringPart1 = new string(key1.TakeWhile(c => !Char.IsDigit(c)).ToArray());
            string stringPart2 = new string(key2.TakeWhile(c => !Char.IsDigit(c)).ToArray());

            string numberPart1 = key1.Substring(stringPart1.Length);
            string numberPart2 = key2.Substring(stringPart2.Length);
            // The rest must be all digits, so a name like "A1B" makes int.Parse throw
            // FormatException.
            int number1 = String.IsNullOrEmpty(numberPart1) ? 0 : int.Parse(numberPart1);
            int number2 = String.IsNullOrEmpty(numberPart2) ? 0 : int.Parse(numberPart2);

            if (number1 == number2)
            {
                //String section
                return stringPart1.CompareTo(stringPart2);
            }

            // Number section
            return number1.CompareTo(number2);
        }

        /// <summary>
        /// Gathers all non-digits and all digits of each name separately, e.g. "B12" gives "B" and
        /// 12, and "A10" sorts after "A9" because 10 &gt; 9.
        /// </summary>
        public int CompareStringsNatural(string key1, string key2)
        {
            // Split each name into alphabetic and numeric parts
            string stringPart1 = GetCharacters(key1);
            string stringPart2 = GetCharacters(key2);

            string numberPart1 = GetDigits(key1);
            string numberPart2 = GetDigits(key2);
            // More digits than an int can hold make int.Parse throw OverflowException.
            int number1 = String.IsNullOrEmpty(numberPart1) ? 0 : int.Parse(numberPart1);
            int number2 = String.IsNullOrEmpty(numberPart2) ? 0 : int.Parse(numberPart2);

            // Letters are compared only when both names have all their non-digits at the start, as
            // in "A12" or "GATE 5"; if either name fails this, as "1A" or "A1B" do, only the
            // numbers decide, and a name with no digits counts as 0.
            if (!String.IsNullOrEmpty(stringPart1) && key1.StartsWith(stringPart1))
            {
                if (!String.IsNullOrEmpty(stringPart2) && key2.StartsWith(stringPart2))
                {
                    // string.CompareTo is culture-sensitive, so letter order follows the current
                    // culture.
                    int letterOrder = stringPart1.CompareTo(stringPart2);
                    if (letterOrder != 0)
                        return letterOrder;
                    return number1.CompareTo(number2);
                }
                else
                {
                    return number1.CompareTo(number2);
                }
            }
            else if (!String.IsNullOrEmpty(stringPart2) && key2.StartsWith(stringPart2))
            {
                // This inner test can never be true, since this branch is reached only when key1
                // failed the same test above, so the number comparison below always runs here.
                if (!String.IsNullOrEmpty(stringPart1) && key1.StartsWith(stringPart1))
                {
                    int letterOrder = stringPart1.CompareTo(stringPart2);
                    if (letterOrder != 0)
                        return letterOrder;
                    return number1.CompareTo(number2);
                }
                else
                {
                    return number1.CompareTo(number2);
                }
            }

            return number1.CompareTo(number2);
        }

        private string GetCharacters(string key)
        {
            string str = "";
            for (int i = 0; i < key.Length; i++)
            {
                if (!Char.IsDigit(key[i]))
                {
                    str += key[i].ToString();
                }
            }
            return str;
        }

        private string GetDigits(string key)
        {
            string str = "";
            for (int i = 0; i < key.Length; i++)
            {
                if (Char.IsDigit(key[i]))
                {
                    str += key[i].ToString();
                }
            }
            return str;
        }
    }
}

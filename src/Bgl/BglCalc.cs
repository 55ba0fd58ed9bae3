using System.Collections.Generic;
using System;

namespace BellaRia.Bgl
{
    public class BglCalc
    {
        public static Double LongitudeFromDword(int dword)
        {
            // Maps 0 to 805306368 onto -180 to +180 degrees, so 402653184 gives 0 degrees.
            return Convert.ToDouble(dword) * (360.0d / 805306368.0d) - 180;
        }

        public static Double LatitudeFromDword(int dword)
        {
            // Maps 0 to 268435456 onto +90 down to -90... 0 gives 90 degrees, 268435456 gives 0
            // degrees.
            return 90d - Convert.ToDouble(dword) * (90.0d / 268435456.0d);
        }

        /**
         * Calculate ICAO identifier from given dword
         * "In headers, ident is shifted right 5 bits for this reason."
         */
        public static string IcaoFromDword(int dword, bool fromAirportRecord)
        {
            string ident = "";
            int b = dword;
            if (fromAirportRecord)
            {
                // Airport records keep the identifier shifted left by 5; other callers shift
                // before calling.
                b = b >> 5;
            }

            List<int> digits = new List<int>();
            if (b > 0 && b <= 37) digits.Add(b);
            // Base-38 digits, most significant first; the leading digit is added once the quotient
            // drops to 37 or below (a one-character ident is that digit alone).
            while (b > 37)
            {
                int modulo = b % 38;
                digits.Insert(0, modulo);
                b = (b - modulo) / 38;
                if (b <= 37) digits.Insert(0, b);
            }

            foreach (int d in digits)
            {
                // Digit 0 is a space, 2 to 11 are '0' to '9', 12 and above are letters from 'A'.
                if (d == 0)
                {
                    ident += " ";
                }
                else if (d > 1 && d < 12)
                {
                    ident += Convert.ToChar(48 + (d - 2));
                }
                else
                {
                    ident += Convert.ToChar(65 + (d - 12));
                }
            }

            return ident;
        }
    }
}

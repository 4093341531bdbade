/*
 * Rounds decimals with midpoint away from zero, so 2.5 gives 3 rather than banker's 2.
 * RoundToFiveCents and RoundForDisplay build on the Round overloads here.
 */
using System;

namespace Alvevo.SharedLibrary.Utils {
    public static class MathUtil {
        public static int Round(decimal value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }
        public static decimal Round(this decimal value, int decimalPoints)
        {
            return Math.Round(value, decimalPoints, MidpointRounding.AwayFromZero);
        }
        public static decimal RoundToFiveCents(this decimal value)
        {
            // 1.23 / 0.05 is 24.6, which rounds to 25, and 25 * 0.05 gives 1.25.
            return Round(value / 0.05m) * 0.05m;
        }
        public static int GenerateRandomNumber(int digits)
        {
            Random rnd = new Random();
            return rnd.Next((int)(Math.Pow(10, (digits - 1))), (int)(Math.Pow(10, digits)) - 1);
        }
        public static decimal RoundForDisplay(decimal value, bool isWholeNumberRoundingEnable = false)
        {
            if (isWholeNumberRoundingEnable)
            {
                // Each check uses the shorter precision only when it loses nothing against four
                // places. So 1.2500 returns 1.25, while 1.23456 fails at two and three places and
                // returns 1.2346.
                if (Round(value, 0) == Round(value, 4))
                {
                    return Round(value, 0);
                }
            }

            if (Round(value, 2) == Round(value, 4))
            {
                return Round(value, 2);
            }
            
            if (Round(value, 3) == Round(value, 4))
            {
                return Round(value, 3);
            }

            return Round(value, 4);
        }
    }
}

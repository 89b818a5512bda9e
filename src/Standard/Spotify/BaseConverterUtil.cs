/*
 * Converts whole numbers between BigInteger values and text numerals in any radix from 2 to 62.
 * Every public method funnels into two private routines. FromOtherBaseToDecimal parses a numeral
 * into a BigInteger, and FromDecimalToOtherBase renders a BigInteger as a numeral. Convert chains
 * the two to move from one radix to another. Parsing ignores letter case for radix 36 and below
 * but not for radix 62, so base-62 text must be read back with its exact casing.
 */
using System;
using System.Numerics;

namespace Standard.Spotify {
    class BaseConverterUtil {
        /// <summary>
        /// This is the digit alphabet. A character's index is its value, and a radix r uses only
        /// the first r characters, so base 16 uses 0-9a-f and base 62 uses all 62.
        /// </summary>
        static readonly string CHARACTERS = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";


        /**
         * The minimum supported radix.
         */
        public const int MIN_RADIX = 2;

        /**
         * The maximum supported radix.
         */
        public const int MAX_RADIX = 62;

        public static string toBase62(BigInteger decimalNumber)
        {
            return FromDecimalToOtherBase(MAX_RADIX, decimalNumber);
        }

        public static string toBase36(BigInteger decimalNumber)
        {
            return FromDecimalToOtherBase(36, decimalNumber);
        }

        public static string toBase16(BigInteger decimalNumber)
        {
            return FromDecimalToOtherBase(16, decimalNumber);
        }

        public static string toBase8(BigInteger decimalNumber)
        {
            return FromDecimalToOtherBase(8, decimalNumber);
        }

        public static string toBase2(BigInteger decimalNumber)
        {
            return FromDecimalToOtherBase(2, decimalNumber);
        }

        public static BigInteger fromBase62(String base62Number)
        {
            return FromOtherBaseToDecimal(MAX_RADIX, base62Number);
        }

        public static BigInteger fromBase36(String base36Number)
        {
            return FromOtherBaseToDecimal(36, base36Number);
        }

        public static BigInteger fromBase16(String base16Number)
        {
            return FromOtherBaseToDecimal(16, base16Number);
        }

        public static BigInteger fromBase8(String base8Number)
        {
            return FromOtherBaseToDecimal(8, base8Number);
        }

        public static BigInteger fromBase2(String base2Number)
        {
            return FromOtherBaseToDecimal(2, base2Number);
        }

        /**
         * Convert a source to a target radix.
         * 
         * converter.convert("415", 10, 16) returns "19f"
         * 
         * converter.convert("19F", 16, 10) returns "415"
         * 
         * @param source the source value
         * @param sourceRadix the source radix
         * @param targetRadix the target radix
         * @return converted number
         * @throws ArgumentException
         */
        public static string Convert(string source, int sourceRadix, int targetRadix) {
            // Goes through a BigInteger, so any length is handled. For example, "19F" from 16 to
            // 10 parses as 1*256 + 9*16 + 15 = 415 and then renders as "415". Either radix outside
            // 2..62 throws ArgumentOutOfRangeException.
            return FromDecimalToOtherBase(targetRadix, FromOtherBaseToDecimal(sourceRadix, source));
        }

        // decimal to any base
        private static string FromDecimalToOtherBase(int targetRadix, BigInteger decimalNumber) {
            if (targetRadix < MIN_RADIX || targetRadix > MAX_RADIX)
                throw new ArgumentOutOfRangeException("targetRadix", "Target radix needs to be in a range from " + MIN_RADIX + " to " + MAX_RADIX);

            // Zero is special-cased because the loop below never runs for it and would otherwise
            // return an empty string.
            string ret = decimalNumber == 0 ? "0" : "";
            BigInteger remainder = BigInteger.Zero;
            // Repeated division: each remainder is the next lowest digit and is prepended. For
            // example, 415 in base 16 gives 15 ('f'), then 25 % 16 = 9, then 1, producing "19f".
            // The loop stops once the number has been divided down to zero, since quotient is only
            // the constant zero.
            for (BigInteger quotient = BigInteger.Zero; decimalNumber != quotient; decimalNumber /= targetRadix) {
                remainder = decimalNumber % targetRadix;
                ret = CHARACTERS.Substring((int)remainder, 1) + ret;
            }
            return ret;
        }

        // any base to decimal
        private static BigInteger FromOtherBaseToDecimal(int sourceRadix, String source) {
            if (sourceRadix < MIN_RADIX || sourceRadix > MAX_RADIX)
                throw new ArgumentOutOfRangeException("sourceRadix", "Source radix needs to be in a range from " + MIN_RADIX + " to " + MAX_RADIX);

            BigInteger radix = new BigInteger(sourceRadix);
            BigInteger number = new BigInteger(0);
            BigInteger placeValue = new BigInteger(1);
            // Walks from the rightmost digit while placeValue holds radix to the power of the
            // position. An empty source gives 0.
            for (int i = source.Length - 1; i >= 0; i--) {
                // Digit returns -1 for a character outside this radix's alphabet slice, and that
                // is turned into an ArgumentException naming the character.
                int digit = Digit(source[i], sourceRadix);
                if (digit == -1)
                    throw new ArgumentException("The character '" + source[i] + "' is not defined for the source radix.", "sourceRadix");
                number += placeValue * digit;
                placeValue *= radix;
            }
            return number;
        }

        private static int Digit(char ch, int radix) {
            // For radix 36 and below the alphabet slice holds only lowercase letters, so lowering
            // the character makes parsing case-insensitive. In radix 62, 'a' (10) and 'A' (36) are
            // different digits, so the case is kept.
            if (radix <= 36) {
                ch = Char.ToLower(ch);
            }
            return CHARACTERS.Substring(0, radix).IndexOf(ch);
        }

        private static char ForDigit(int digit, int radix) {
            // A digit value at or above radix throws, because the slice is only radix characters
            // long.
            return CHARACTERS.Substring(0, radix)[digit];
        }
    }
}

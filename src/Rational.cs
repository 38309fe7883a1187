/*
 * Holds exact fractions for the game's equations: the constructor reduces by the gcd and keeps the
 * denominator positive, so the four operators only build a raw numerator and denominator and leave
 * normalising to it, == can compare fields directly, and ToString writes the result in full-width
 * digits.
 */
using System;

namespace KazuPittan {
    /// <summary>
    /// An exact fraction kept in lowest terms with a positive denominator, so that equal values
    /// compare equal: ２÷４ equals １÷２.
    /// </summary>
    public struct Rational {
        private int num, den;

        public Rational(int value) : this(value, 1) {
        }

        private Rational(int numerator, int denominator) {
            // A zero denominator comes only from a division by zero.
            if (denominator == 0) {
                throw new DivideByZeroException();
            }
            // Multiplying by the denominator's sign moves any minus sign to the numerator: for 2
            // and −4, gcd is 2 and g is −2, giving −1÷2.
            int g = gcd(Math.Abs(numerator), Math.Abs(denominator)) * Math.Sign(denominator);
            num = numerator / g;
            den = denominator / g;
        }

        private static int gcd(int a, int b) {
            // Euclid's algorithm; gcd(0, d) is d, so a zero numerator always reduces to 0÷1.
            return b == 0 ? a : gcd(b, a % b);
        }

        public static Rational operator +(Rational r1, Rational r2) {
            return new Rational(r1.num * r2.den + r2.num * r1.den, r1.den * r2.den);
        }
        public static Rational operator -(Rational r1, Rational r2) {
            return new Rational(r1.num * r2.den - r2.num * r1.den, r1.den * r2.den);
        }
        public static Rational operator *(Rational r1, Rational r2) {
            return new Rational(r1.num * r2.num, r1.den * r2.den);
        }
        public static Rational operator /(Rational r1, Rational r2) {
            // A zero divisor has num 0, so the new denominator is 0 and the constructor throws.
            return new Rational(r1.num * r2.den, r1.den * r2.num);
        }

        public static bool operator ==(Rational r1, Rational r2) {
            return r1.num == r2.num && r1.den == r2.den;
        }
        public static bool operator !=(Rational r1, Rational r2) {
            return !(r1 == r2);
        }

        /// <summary>
        /// Writes the value in the tiles' full-width characters: "１２", "－１÷３".
        /// </summary>
        public override string ToString() {
            string buf = (num < 0 ? "－" : "") + full_width(Math.Abs(num));
            return den == 1 ? buf : buf + "÷" + full_width(den);
        }

        private static string full_width(int value) {
            string buf = "";
            foreach (char c in value.ToString()) {
                // Shifts each ASCII digit by its offset from '0' onto '０', so 12 becomes １２.
                buf += (char)('０' + c - '0');
            }
            return buf;
        }
    }
}

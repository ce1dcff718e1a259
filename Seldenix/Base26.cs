using System;
using System.Numerics;
using System.Text;

namespace Base26Calculations
    {
    /// <summary>
    /// A whole number written with the letters A to Z as its digits (A = 0). Any string gives a
    /// value: a letter counts as its digit in either case, any other character as its code modulo
    /// 26.
    /// </summary>
    public class Base26
        {
        private BigInteger value;

        private Base26(BigInteger v)
            {
            value = v;
            }

        public Base26(string digits)
            {
            value = BigInteger.Zero;
            foreach(char c in digits ?? "")
                {
                char u = char.ToUpperInvariant(c);
                int digit = (u >= 'A' && u <= 'Z') ? u - 'A' : c % 26;
                value = value * 26 + digit;
                }
            }

        public static Base26 operator +(Base26 a, Base26 b)
            {
            return new Base26(a.value + b.value);
            }

        public override string ToString()
            {
            if(value.IsZero) return "A";
            StringBuilder sb = new StringBuilder();
            for(BigInteger v = value; v > 0; v /= 26)
                sb.Insert(0, (char)('A' + (int)(v % 26)));
            return sb.ToString();
            }
        }
    }

/*
 * Implements a signed 128-bit integer in two's complement, split into an unsigned low word and a
 * signed high word. Addition carries between the words, and subtraction and negation are built
 * from addition and bitwise complement. Shifts move bits across the word boundary. Multiplication
 * sums the 32-bit partial products that fit, and division is a 128-step shift-and-subtract loop
 * with signs applied afterwards. Decimal and hex formatting repeatedly divide by 10 or 16, and
 * Parse builds the value digit by digit with overflow checks.
 */
using System;
using System.Text;

namespace SyveNor
{
    public struct Int128 : IComparable, IFormattable, IConvertible, IComparable<Int128>, IEquatable<Int128>
    {
        /// <summary>
        /// The value is _hi * 2^64 + _lo. The low word is unsigned, and the high word's top bit is
        /// the sign of the whole number.
        /// </summary>
        private ulong _lo;
        private long _hi;

        /// <summary>
        /// Both halves are taken as given, so new Int128(0, 1) is 2^64.
        /// </summary>
        public Int128(ulong low, long high)
        {
            _lo = low;
            _hi = high;
        }

        #region Properties

        /// <summary>
        /// The setters change one raw half without touching the other.
        /// </summary>
        public ulong Low
        {
            get { return (_lo); }
            set { _lo = value; }
        }

        public long High
        {
            get { return (_hi); }
            set { _hi = value; }
        }

        #endregion

        #region operators
        //--------------------
        // conversion operators
        //--------------------

        // From signed
        // No loss, no checks necessary.
        public static implicit operator Int128(Int64 i)
        {
            // Sign extension: -1 becomes low 0xFFFFFFFFFFFFFFFF and high -1, which is all 128 bits
            // set.
            return new Int128((ulong)i, i < 0 ? -1 : 0);
        }

        // From unsigned
        // No loss, no checks necessary.
        public static implicit operator Int128(UInt64 u)
        {
            // Zero extension: the high word is always 0, so ulong.MaxValue stays positive.
            return new Int128(u, 0);
        }

        // From signed
        // No loss, no checks necessary.
        public static implicit operator Int128(Int32 i)
        {
            // Widening through Int64 reuses the sign-extending conversion above.
            return (Int64)i;
        }

        // From unsigned
        // No loss, no checks necessary.
        public static implicit operator Int128(UInt32 u)
        {
            return (UInt64)u;
        }

        // From signed
        // No loss, no checks necessary.
        public static implicit operator Int128(Int16 i)
        {
            return (Int64)i;
        }

        // From unsigned
        // No loss, no checks necessary.
        public static implicit operator Int128(UInt16 u)
        {
            return (UInt64)u;
        }

        // From unsigned
        // No loss, no checks necessary.
        public static implicit operator Int128(char c)
        {
            // A char is never negative, so widening it through Int64 gives a high word of 0.
            return (Int64)c;
        }

        // From signed
        // No loss, no checks necessary.
        public static implicit operator Int128(SByte i)
        {
            return (Int64)i;
        }

        // From unsigned
        // No loss, no checks necessary.
        public static implicit operator Int128(byte u)
        {
            return (UInt64)u;
        }
        //--------------------
        // To signed
        // It's not safe by default, so lose the implicit conversion and
        // let the user specify "unchecked".
        //--------------------
        public static explicit operator long(Int128 a)
        {
            // Keeps only the low 64 bits, so 2^64 + 5 becomes 5 and the high word is dropped.
            return (Int64)a._lo;
        }

        //--------------------
        // To unsigned
        //--------------------
        public static explicit operator ulong(Int128 a)
        {
            return a._lo;
        }

        //--------------------
        // To signed
        //--------------------
        public static explicit operator int(Int128 a)
        {
            // Keeps the low 32 bits of the low word.
            return (Int32)a._lo;
        }

        //--------------------
        // To unsigned
        //--------------------
        public static explicit operator uint(Int128 a)
        {
            return (UInt32)a._lo;
        }

        //--------------------
        // To signed
        //--------------------
        public static explicit operator short(Int128 a)
        {
            return (Int16)a._lo;
        }

        //--------------------
        // To unsigned
        //--------------------
        public static explicit operator ushort(Int128 a)
        {
            return (UInt16)a._lo;
        }

        //--------------------
        // To unsigned
        //--------------------
        public static explicit operator char(Int128 a)
        {
            return (char)a._lo;
        }

        //--------------------
        // To signed
        //--------------------
        public static explicit operator sbyte(Int128 a)
        {
            return (SByte)a._lo;
        }

        //--------------------
        // To unsigned
        //--------------------
        public static explicit operator byte(Int128 a)
        {
            return (byte)a._lo;
        }

        //--------------------
        // unary operators.
        //--------------------
        public static Int128 operator +(Int128 a)
        {
            // Unary plus doesn't do anything.
            return a;
        }

        public static Int128 operator ~(Int128 a)
        {
            unchecked
            {
                // Each half is complemented on its own. Adding one to the result gives the
                // negation.
                return new Int128(~a._lo, ~a._hi);
            }
        }

        /// <summary>
        /// The operand is a copy of the struct, so the caller's variable changes only through
        /// assignment. When the low word wraps from ulong.MaxValue to 0, the carry goes into the
        /// high word.
        /// </summary>
        public static Int128 operator ++(Int128 a)
        {
            a._lo++;
            if (a._lo == 0)
                a._hi++;
            return a;
        }

        public static Int128 operator --(Int128 a)
        {
            // The borrow has to be checked before decrementing, while a zero low word can still be
            // seen.
            if (a._lo == 0)
                a._hi--;
            a._lo--;
            return a;
        }

        public static Int128 operator -(Int128 a)
        {
            // Two's-complement negation: complement every bit, then add one. MinValue negates to
            // itself.
            Int128 b = ~a;
            return ++b;
        }

        //--------------------
        // binary operators
        //--------------------
        public static Int128 operator +(Int128 a, Int128 b)
        {
            // Both words are added without checks. For example, a low word of 0xFFFFFFFFFFFFFFFF
            // plus 1 gives 0, which is less than loBefore, so 1 is carried into the high word.
            Int128 tmp = a;
            ulong loBefore = a._lo;

            tmp._lo += b._lo;
            tmp._hi += b._hi;

            // The low word overflowed if the resulting
            // value is less than either of the operands.
            if (tmp._lo < loBefore)
                tmp._hi += 1;

            return tmp;
        }

        public static Int128 operator -(Int128 a, Int128 b)
        {
            // Subtraction adds the two's-complement negation, so it wraps in the same way as
            // addition.
            return a + (-b);
        }

        public static Int128 operator &(Int128 a, Int128 b)
        {
            Int128 tmp = a;
            tmp._lo &= b._lo;
            tmp._hi &= b._hi;
            return tmp;
        }

        public static Int128 operator |(Int128 a, Int128 b)
        {
            Int128 tmp = a;
            tmp._lo |= b._lo;
            tmp._hi |= b._hi;
            return tmp;
        }

        public static Int128 operator ^(Int128 a, Int128 b)
        {
            Int128 tmp = a;
            tmp._lo ^= b._lo;
            tmp._hi ^= b._hi;
            return tmp;
        }

        public static Int128 operator <<(Int128 a, int n)
        {
            // Shift counts of zero or less return the value unchanged and do not shift the other
            // way.
            if (n <= 0)
                return a;

            // Beyond 127, all bits would be shifted out and the output 
            // would be equal to 0.
            if (n > 127)
                return 0;

            Int128 tmp = a;
            // For counts of 64 or more the low word moves into the high word first, which leaves a
            // count from 0 to 63.
            if (n > 63)
            {
                n -= 64;
                tmp._hi = (long)tmp._lo;
                tmp._lo = 0;
            }
            // This guard matters because C# masks a 64-bit shift count to 6 bits. With n = 0,
            // shifting the low word right by 64 would return it unchanged instead of giving 0.
            if (n > 0)
            {
                // These are the top n bits of the low word, which move into the bottom of the high
                // word.
                ulong tmp3 = (tmp._lo >> (64 - n));
                tmp._lo <<= n;
                tmp._hi <<= n;
                tmp._hi |= (long)tmp3;
            }

            return tmp;

        }

        public static Int128 operator >>(Int128 a, int n)
        {
            if (n <= 0)
                return a;

            // Beyond 127, all bits would be shifted out and only the sign 
            // would be left: 0, or -1 for a negative value.
            if (n > 127)
                return a < 0 ? -1 : 0;

            Int128 tmp = a;

            if (n > 63)
            {
                n -= 64;
                tmp._lo = (ulong)tmp._hi;
                // Shifting the high word right by 63 leaves only its sign, 0 or -1. This fills the
                // high word the way an arithmetic shift would.
                tmp._hi >>= 63;
            }

            if (n > 0)
            {
                // The bottom n bits of the high word move into the top of the low word. The cast
                // to ulong keeps their bit pattern.
                ulong tmp2 = (ulong)(tmp._hi << (64 - n));
                // The signed high word shifts arithmetically and keeps the sign, while the
                // unsigned low word shifts in zeros.
                tmp._hi >>= n;
                tmp._lo >>= n;
                tmp._lo |= tmp2;
            }

            return tmp;
        }

        public static bool operator ==(Int128 a, Int128 b)
        {
            return a._hi == b._hi && a._lo == b._lo;
        }

        public static bool operator !=(Int128 a, Int128 b)
        {
            return !(a == b);
        }

        public static bool operator >(Int128 a, Int128 b)
        {
            // The high words are compared as signed values, so -1 (high word -1) is less than 1
            // (high word 0). Only when they are equal are the low words compared, as unsigned
            // values.
            int cmphi = a._hi.CompareTo(b._hi);
            if (cmphi == 0)
                return a._lo > b._lo;

            return cmphi > 0;
        }

        public static bool operator <(Int128 a, Int128 b)
        {
            int cmphi = a._hi.CompareTo(b._hi);
            if (cmphi == 0)
                return a._lo < b._lo;

            return cmphi < 0;
        }

        /// <summary>
        /// These are defined as the negation of the strict comparisons, so they stay consistent
        /// with them.
        /// </summary>
        public static bool operator >=(Int128 a, Int128 b)
        {
            return !(a < b);
        }

        public static bool operator <=(Int128 a, Int128 b)
        {
            return !(a > b);
        }

        public static Int128 operator *(Int128 a, Int128 b)
        {
            // Each operand is split into four 32-bit limbs. The limb product at positions i and j
            // has weight 2^(32(i+j)). The ten pairs with i + j of 3 or less are summed, and the
            // rest lie wholly at or above bit 128.
            uint aHH = (uint)(a._hi >> 32);
            uint aHL = (uint)(a._hi & UInt32.MaxValue);
            uint aLH = (uint)(a._lo >> 32);
            uint aLL = (uint)(a._lo & UInt32.MaxValue);

            ulong bHH = (ulong)(b._hi >> 32);
            ulong bHL = (ulong)(b._hi & UInt32.MaxValue);
            ulong bLH = (b._lo >> 32);
            ulong bLL = (b._lo & UInt32.MaxValue);

            unchecked
            {
                // Only the partial products that land below bit 128 are kept.
                ulong part;
                // A product of two 32-bit limbs always fits in a ulong, so r1, r2, r5 and r6 are
                // exact before they are placed.
                Int128 r1 = bLL * aLL;
                Int128 r2 = bLL * aLH;
                r2 <<= 32;
                // Products of weight 2^64 go straight into the high word. Those of weight 2^96 are
                // shifted left 32 within the high word, so their upper halves fall away.
                Int128 r3 = new Int128(0, (Int64)bLL * aHL);
                part = bLL * aHH;
                Int128 r4 = new Int128(0, (Int64)part << 32);
                Int128 r5 = bLH * aLL;
                r5 <<= 32;
                Int128 r6 = new Int128(0, (Int64)bLH * aLH);
                part = bLH * aHL;
                Int128 r7 = new Int128(0, (Int64)part << 32);
                Int128 r8 = new Int128(0, (Int64)bHL * aLL);
                part = bHL * aLH;
                Int128 r9 = new Int128(0, (Int64)part << 32);
                part = bHH * aLL;
                Int128 r10 = new Int128(0, (Int64)part << 32);

                return r1 + r2 + r3 + r4 + r5 + r6 + r7 + r8 + r9 + r10;
            }
        }

        public static void UnsignedDivMod(Int128 dividend, Int128 divisor,
            out Int128 quotient, out Int128 remainder)
        {
            // A zero divisor throws DivideByZeroException before the loop starts.
            if (divisor == 0)
                throw new DivideByZeroException();

            // The quotient starts out holding the dividend. Each step shifts its top bit into the
            // remainder, so after 128 steps every dividend bit has been replaced by a quotient
            // bit.
            quotient = dividend;
            remainder = 0;

            for (int i = 0; i < 128; i++)
            {
                // Left-shift the current quotient and remainder by 1, 
                // carrying the MSB of the quotient to become the new 
                // remainder.
                remainder <<= 1;
                // A negative quotient means its top bit is set, and that bit is the next dividend
                // bit to move into the remainder.
                if (quotient < 0)
                    remainder._lo |= 1;
                quotient <<= 1;

                if (remainder >= divisor)
                {
                    remainder -= divisor;
                    // The shift left the low bit at zero, so adding one records a 1 quotient bit.
                    quotient++;
                }
            }
        }

        // This is the main divide routine.  It breaks it down into an
        // unsigned divide, then sets the sign on the quotient and 
        // remainder after the unsigned divide.
        public static void DivMod(Int128 dividend, Int128 divisor,
            out Int128 quotient, out Int128 remainder)
        {
            // The remainder takes the dividend's sign, and the quotient is negative when exactly
            // one operand is. For example, -7 / 2 gives quotient -3 and remainder -1, which
            // truncates toward zero as C# integers do.
            int qsign = 1;
            int rsign = 1;

            if (dividend < 0)
            {
                dividend = -dividend;
                rsign = -1;
            }

            if (divisor < 0)
            {
                divisor = -divisor;
                qsign = -1;
            }

            qsign *= rsign;

            UnsignedDivMod(dividend, divisor, out quotient, out remainder);

            // The sign is applied by multiplying by 1 or -1, with the int converted implicitly.
            quotient *= qsign;
            remainder *= rsign;

        }

        /// <summary>
        /// Runs the full DivMod and keeps only the quotient. The % operator below does the same and
        /// keeps only the remainder.
        /// </summary>
        public static Int128 operator /(Int128 a, Int128 b)
        {
            Int128 rem, div;
            Int128.DivMod(a, b, out div, out rem);
            return div;
        }

        public static Int128 operator %(Int128 a, Int128 b)
        {
            Int128 div, rem;
            Int128.DivMod(a, b, out div, out rem);
            return rem;
        }

        #endregion

        /// <summary>
        /// Gets the maximum value for this creation of the Int128 struct.
        /// </summary>
        public static readonly Int128 MaxValue = new Int128(0xffffffffffffffff,
                                                             0x7fffffffffffffff);

        /// <summary>
        /// Gets the minimum value for this creation of the Int128 struct.
        /// </summary>
        public static readonly Int128 MinValue = new Int128(0x0000000000000000,
                                                             unchecked((long)0x8000000000000000));

        /// <summary>
        /// Any boxed value that is not an Int128, including null, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Int128))
                return false;

            return this == (Int128)obj;
        }

        /// <summary>
        /// Folds the two halves into 64 bits with XOR, then folds those 64 bits into 32.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                long i = _hi ^ (long)_lo;
                return (int)((i >> 32) ^ i);
            }
        }

        #region Object

        /// <summary>
        /// Unlike Equals, a value that is not an Int128 throws ArgumentException here instead of
        /// returning a result.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is Int128))
                throw new ArgumentException("Object must be of type Int128.");

            return CompareTo((Int128)obj);
        }

        #endregion //  Object

        #region IComparable

        /// <summary>
        /// Uses the same ordering as the operators: signed high word first, then unsigned low word.
        /// </summary>
        public int CompareTo(Int128 other)
        {
            int i = _hi.CompareTo(other._hi);
            if (i == 0)
                i = _lo.CompareTo(other._lo);
            return i;
        }

        #endregion //  IComparable

        #region IEquatable

        public bool Equals(Int128 other)
        {
            return this == other;
        }

        #endregion //  IEquatable

        #region IConvertible

        /// <summary>
        /// Object is returned because no TypeCode covers a 128-bit integer.
        /// </summary>
        public TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            // Any nonzero bit in either half counts as true.
            return (_lo != 0 || _hi != 0);
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            // The range check comes before the cast, because the explicit cast would silently keep
            // only the low bits. The bounds widen to Int128 through the implicit conversions.
            if (this < (Int128)Byte.MinValue || this > (Int128)Byte.MaxValue)
                throw new System.OverflowException();

            return (byte)this;
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            if (this < (Int128)Char.MinValue || this > (Int128)Char.MaxValue)
                throw new System.OverflowException();

            return (char)this;
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            // DateTime, decimal, double, float and string conversions through IConvertible all
            // throw InvalidCastException. ToString(format, provider) is the working way to get
            // text.
            throw new InvalidCastException();
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            if (this < (Int128)Int16.MinValue || this > (Int128)Int16.MaxValue)
                throw new System.OverflowException();

            return (short)this;
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            if (this < (Int128)Int32.MinValue || this > (Int128)Int32.MaxValue)
                throw new System.OverflowException();

            return (int)this;
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            if (this < (Int128)Int64.MinValue || this > (Int128)Int64.MaxValue)
                throw new System.OverflowException();

            return (long)this;
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            if (this < (Int128)SByte.MinValue || this > (Int128)SByte.MaxValue)
                throw new System.OverflowException();

            return (sbyte)this;

        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            // Goes through the interface so that the explicitly implemented members can be called.
            IConvertible thisAsConvertible = this;

            // Each supported target is matched by exact type. Int128 returns the value itself,
            // boxed, and any other type throws InvalidCastException.
            if (conversionType == typeof(bool))
                return thisAsConvertible.ToBoolean(provider);
            else if (conversionType == typeof(byte))
                return thisAsConvertible.ToByte(provider);
            else if (conversionType == typeof(char))
                return thisAsConvertible.ToChar(provider);
            else if (conversionType == typeof(DateTime))
                return thisAsConvertible.ToDateTime(provider);
            else if (conversionType == typeof(decimal))
                return thisAsConvertible.ToDecimal(provider);
            else if (conversionType == typeof(double))
                return thisAsConvertible.ToDouble(provider);
            else if (conversionType == typeof(Int16))
                return thisAsConvertible.ToInt16(provider);
            else if (conversionType == typeof(Int32))
                return thisAsConvertible.ToInt32(provider);
            else if (conversionType == typeof(Int64))
                return thisAsConvertible.ToInt64(provider);
            else if (conversionType == typeof(sbyte))
                return thisAsConvertible.ToSByte(provider);
            else if (conversionType == typeof(float))
                return thisAsConvertible.ToSingle(provider);
            else if (conversionType == typeof(string))
                return thisAsConvertible.ToString(provider);
            else if (conversionType == typeof(UInt16))
                return thisAsConvertible.ToUInt16(provider);
            else if (conversionType == typeof(UInt32))
                return thisAsConvertible.ToUInt32(provider);
            else if (conversionType == typeof(UInt64))
                return thisAsConvertible.ToUInt64(provider);
            else if (conversionType == typeof(Int128))
                return this;

            throw new InvalidCastException();
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            if (this < (Int128)UInt16.MinValue || this > (Int128)UInt16.MaxValue)
                throw new System.OverflowException();

            return (ushort)this;
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            if (this < (Int128)UInt32.MinValue || this > (Int128)UInt32.MaxValue)
                throw new System.OverflowException();

            return (uint)this;
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            if (this < (Int128)UInt64.MinValue || this > (Int128)UInt64.MaxValue)
                throw new System.OverflowException();

            return (ulong)this;
        }

        #endregion //  IConvertible

        #region IFormattable

        public override string ToString()
        {
            // With no format, the value is written in decimal without separators.
            return ToString(null, null);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Only the first character of the format is examined: X or x selects hex and N or n
            // selects grouped decimal. Anything else falls back to plain decimal, so "N2" behaves
            // like "N".
            if (String.IsNullOrEmpty(format))
                return FormatNumber(false);

            if (format[0] == 'X' || format[0] == 'x')
                return FormatHex();

            if (format[0] == 'N' || format[0] == 'n')
                return FormatNumber(true);

            return FormatNumber(false);
        }

        /// <summary>
        /// Digits come out least significant first and are reversed at the end. For example, 1234
        /// with separators builds "432,1" and returns "1,234".
        /// </summary>
        private string FormatNumber(bool bUseSeparators)
        {
            // There is no need for anything fancy. The intermediate results always 
            // fit in an Int128, so just use basic string operations.
            StringBuilder sb = new StringBuilder();

            // To keep things simple, just work with positive values and add the 
            // sign on at the end.
            Int128 tmp = this >= 0 ? this : -this;

            Int128 cur;
            int nDigits = 0;
            do
            {
                // The counter puts a comma before every fourth collected digit, which separates
                // groups of three in the reversed string.
                if (bUseSeparators)
                {
                    if (++nDigits > 3)
                    {
                        sb.Append(',');
                        nDigits = 1;
                    }
                }
                UnsignedDivMod(tmp, 10, out tmp, out cur);
                // The char '0' converts to Int128 and the sum is cast back to char. The remainder
                // is always from 0 to 9.
                sb.Append((char)(cur + '0'));
            }
            while (tmp > 0);

            // The minus sign is appended last so that the reversal moves it to the front.
            if (this < 0)
                sb.Append('-');

            // Reverse the result and return.
            int i = 0;
            int j = sb.Length - 1;
            while (i < j)
            {
                char temp = sb[i];
                sb[i++] = sb[j];
                sb[j--] = temp;
            }

            return sb.ToString();
        }

        private string FormatHex()
        {
            // Format the 32 hex digits that make up the int128 value,
            // zero-padded on the left.
            StringBuilder sb = new StringBuilder(32);
            // Hex output always has 32 digits. Negative values show their two's-complement bits,
            // so -1 formats as 0x followed by 32 F digits.
            for (int i = 0; i < 32; i++)
                sb.Append('0');

            // Divide by 0x10 to extract the least significant digit
            // first, storing it toward the right-hand side of the 
            // string.  Then divide by 0x10 again to extract the next 
            // digit, and so on.
            Int128 tmp = this;
            // Digits are filled in from the right. Each division removes 4 bits, so at most 32
            // passes run and the unused left positions stay '0'.
            int ich = 31;
            while (tmp != 0)
            {
                Int128 remainder;
                Int128 quotient;
                UnsignedDivMod(tmp, 0x10, out quotient, out remainder);
                tmp = quotient;
                int digit = (int)remainder;
                char cDigit = (char)(digit < 10 ? '0' + digit : 'A' + (digit - 10));
                sb[ich--] = cDigit;
            }

            return "0x" + sb.ToString();
        }

        #endregion //  IFormattable

        #region Parsing

        /// <summary>
        /// Accepts optional surrounding whitespace, one optional sign and decimal digits only. For
        /// example, " -42 " parses to -42, while "12a" or "-" throws FormatException.
        /// </summary>
        public static Int128 Parse(string s)
        {
            Int128 value = 0;

            if (s == null)
                throw new ArgumentNullException("s");

            // strip out leading and/or trailing white space.
            int pos = 0;
            while (pos < s.Length && Char.IsWhiteSpace(s[pos]))
                pos++;

            // An empty or all-whitespace string is a format error.
            if (pos >= s.Length)
                throw new FormatException("Input string was not in a correct format.");

            Int128 sign = 1;
            if (s[pos] == '+')
                pos++;
            else if (s[pos] == '-')
            {
                pos++;
                sign = -1;
            }

            // A sign must be followed by at least one digit.
            if (pos >= s.Length || !Char.IsDigit(s[pos]))
                throw new FormatException("Input string was not in a correct format.");

            while (pos < s.Length)
            {
                if (!Char.IsDigit(s[pos]))
                    break;

                int digit = s[pos] - '0';

                // one more digit would wrap past 128 bits unnoticed...
                if (value < 0 || value > MaxValue / 10)
                    throw new OverflowException();
                // The multiply and add go through the Int128 operators, so any overflow shows up
                // in the top bit that the check below inspects.
                value = value * 10 + digit;

                // detect overflow of a signed Int128; only -2^127 may reach the top bit...
                if ((value._hi & Int64.MinValue) != 0)
                {
                    // A set top bit is accepted only for exactly 2^127 with a negative sign. That
                    // bit pattern is MinValue, so "-170141183460469231731687303715884105728"
                    // parses, while the same digits without the minus throw OverflowException.
                    if (value._lo != 0 || (value._hi & Int64.MaxValue) != 0 || sign > 0)
                        throw new OverflowException();
                }

                pos++;
            }

            // check and skip trailing white space.
            while (pos < s.Length && Char.IsWhiteSpace(s[pos]))
                pos++;

            // Characters left after the trailing whitespace, such as a second number, make the
            // input invalid.
            if (pos < s.Length)
                throw new FormatException("Input string was not in a correct format.");

            if (sign < 0)
                value = -value;

            return value;

        }

        /// <summary>
        /// Every exception from Parse is caught, including the one for a null string, and turned
        /// into false with a result of 0.
        /// </summary>
        public static bool TryParse(string s, out Int128 result)
        {
            try
            {
                result = Int128.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        #endregion // Parsing

    }
}

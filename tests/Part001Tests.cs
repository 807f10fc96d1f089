/*
 * Checks MS-OVBA decompression, dir stream parsing and Int128 against hand-built inputs. The
 * decompression tests build containers byte by byte, and the parser tests assemble records with
 * the Record and Text helpers. The Int128 tests cover arithmetic, shifts, comparison, formatting,
 * parsing and conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace SyveNor.Tests
{
    public class DecompressionTests
    {
        [Fact]
        public void DecompressesRawAndCompressedChunks()
        {
            byte[] raw = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7)).ToArray();
            // Header bytes FF 3F read little-endian as 0x3FFF: the low 12 bits plus 3 give a
            // 4098-byte chunk, and bit 15 clear marks raw data, so exactly 4096 bytes must follow.
            var container = new List<byte> { 0x01, 0xFF, 0x3F };   // raw chunk: flag 0, 4096 bytes
            container.AddRange(raw);
            // Compressed chunk: literals a, b, c, then a copy token for offset 3, length 6.
            container.AddRange(new byte[] { 0x05, 0xB0, 0x08, (byte)'a', (byte)'b', (byte)'c', 0x03, 0x20 });

            var decompression = new Decompression();
            // In the compressed chunk, header 0xB005 gives 5 + 3 = 8 bytes, and flag byte 0x08
            // marks the fourth token as a copy. Token 0x2003 at position 3 gives offset (0x2003 >>
            // 12) + 1 = 3 and length 0x003 + 3 = 6, so abc is copied over itself to give
            // abcabcabc.
            byte[] result = decompression.Decompress(container.ToArray(), container.Count);

            Assert.Equal(raw.Concat(Encoding.ASCII.GetBytes("abcabcabc")), result);
            // The same instance decompresses a second stream from its own start.
            Assert.Equal(result, decompression.Decompress(container.ToArray(), container.Count));
        }

        [Fact]
        public void RefusesAContainerWithoutSignature()
        {
            // The first byte must be the signature 0x01; with 0x02, Decompress returns null
            // instead of throwing.
            Assert.Null(new Decompression().Decompress(new byte[] { 0x02, 0x05, 0xB0 }, 3));
        }
    }

    public class DirStreamParserTests
    {
        static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);

        /// <summary>
        /// A 2-byte id, a 4-byte size and then the data, in BitConverter's byte order.
        /// </summary>
        static IEnumerable<byte> Record(int id, byte[] data)
        {
            return BitConverter.GetBytes((ushort)id).Concat(BitConverter.GetBytes(data.Length)).Concat(data);
        }

        static IEnumerable<byte> Text(int id, string text, int reservedId, string second)
        {
            return Record(id, Cp1252.GetBytes(text)).Concat(Record(reservedId, Cp1252.GetBytes(second)));
        }

        [Fact]
        public void FillsEveryField()
        {
            // SysKind 3 is the fourth SysKinds member, Win64. The version record is written by
            // hand because its 4 is a reserved field, not the length of the 6 bytes of major and
            // minor version that follow.
            byte[] dir = Record(0x01, BitConverter.GetBytes(3))
                .Concat(Record(0x4A, BitConverter.GetBytes(0x6B)))
                .Concat(Record(0x02, BitConverter.GetBytes(0x409)))
                .Concat(Record(0x14, BitConverter.GetBytes(0x409)))
                .Concat(Record(0x03, BitConverter.GetBytes((ushort)1252)))
                .Concat(Record(0x04, Cp1252.GetBytes("Café")))
                .Concat(Text(0x05, "Docs", 0x40, "D\0o\0"))
                .Concat(Text(0x06, "a.chm", 0x3D, "b.chm"))
                .Concat(Record(0x07, BitConverter.GetBytes(77)))
                .Concat(Record(0x08, BitConverter.GetBytes(0)))
                .Concat(BitConverter.GetBytes((ushort)0x09)).Concat(BitConverter.GetBytes(4))
                .Concat(BitConverter.GetBytes(1350)).Concat(BitConverter.GetBytes((ushort)12))
                .Concat(Text(0x0C, "DEBUG = 1", 0x3C, "D\0"))
                .Concat(Record(0x0F, BitConverter.GetBytes((ushort)1)))
                .ToArray();

            DecodedDirStream s = DirStreamParser.ParseDecodedDirStream(dir);

            Assert.Equal(SysKinds.Win64, s.SysKind);
            Assert.Equal(1252, s.CodePage);
            // The é is outside ASCII, so decoding as ASCII or UTF-8 would not give this string;
            // the name must be read with code page 1252 from record 0x03.
            Assert.Equal("Café", s.ProjectName);
            Assert.Equal("Docs", s.ProjectDocString);
            Assert.Equal("a.chm", s.ProjectHelpPath1);
            Assert.Equal("b.chm", s.ProjectHelpPath2);
            Assert.Equal(77, s.HelpContext);
            Assert.Equal(1350, s.VersionMajor);
            Assert.Equal(12, s.VersionMinor);
            Assert.Equal("DEBUG = 1", s.ProjectConstants);
        }

        [Fact]
        public void StopsAtARecordRunningPastTheEnd()
        {
            // SysKind 7 matches no platform and must come back as Unknown. The name record claims
            // 100 bytes while only 5 follow.
            byte[] dir = Record(0x01, BitConverter.GetBytes(7))
                .Concat(Record(0x03, BitConverter.GetBytes((ushort)1252)))
                .Concat(BitConverter.GetBytes((ushort)0x04)).Concat(BitConverter.GetBytes(100))
                .Concat(Cp1252.GetBytes("short"))
                .ToArray();

            DecodedDirStream s = DirStreamParser.ParseDecodedDirStream(dir);

            Assert.Equal(SysKinds.Unknown, s.SysKind);
            Assert.Equal(1252, s.CodePage);
            // Fields read before the overrunning record keep their values, and the name stays null
            // rather than holding a cut string.
            Assert.Null(s.ProjectName);
        }
    }

    public class Int128Tests
    {
        /// <summary>
        /// The first argument is the low 64 bits, unsigned, and the second is the high 64 bits,
        /// signed, as new Int128(ulong.MaxValue, -1) being -1 shows.
        /// </summary>
        static readonly Int128 Big = new Int128(5, 3);   // 3 * 2^64 + 5

        [Fact]
        public void Arithmetic()
        {
            // Adding 2^64 - 5 to the low half 5 wraps it to 0 and carries 1 into the high half, 3
            // + 1 = 4. Big - 6 borrows the other way: the low half wraps to ulong.MaxValue and the
            // high half becomes 2.
            Assert.Equal(new Int128(0, 4), Big + new Int128(ulong.MaxValue - 4, 0));
            Assert.Equal(new Int128(ulong.MaxValue, 2), Big - 6);
            Assert.Equal(new Int128(35, 21), Big * 7);
            Assert.Equal((Int128)(-1), new Int128(ulong.MaxValue, -1));
            Assert.Equal(-Big * -Big, Big * Big);
            Assert.Equal(Big, (Big * 1000 + 999) / 1000);
            Assert.Equal((Int128)999, (Big * 1000 + 999) % 1000);
        }

        [Fact]
        public void DivModTakesItsSignsFromTheOperands()
        {
            Int128 q, r;
            // Division truncates toward zero and the remainder takes the dividend's sign: -7 = 2 *
            // -3 + -1, and 7 = -2 * -3 + 1.
            Int128.DivMod(-7, 2, out q, out r);
            Assert.Equal((Int128)(-3), q);
            Assert.Equal((Int128)(-1), r);
            Int128.DivMod(7, -2, out q, out r);
            Assert.Equal((Int128)(-3), q);
            Assert.Equal((Int128)1, r);
            Assert.Throws<DivideByZeroException>(() => Big / 0);
            Assert.Throws<DivideByZeroException>(() => Big % 0);
        }

        [Fact]
        public void ShiftsAndBitOperators()
        {
            // Shifts carry bits across the halves. 1 << 64 lands in bit 0 of the high half. Big >>
            // 1 moves bit 0 of the high 3 into bit 63 of the low half, above 5 >> 1 = 2.
            Assert.Equal(new Int128(0, 1), (Int128)1 << 64);
            Assert.Equal(new Int128(1UL << 63, 0), (Int128)1 << 63);
            Assert.Equal((Int128)3, Big >> 64);
            Assert.Equal(new Int128(0x8000000000000002, 1), Big >> 1);
            Assert.Equal((Int128)(-4), (Int128)(-1) << 2);
            Assert.Equal((Int128)(-1), (Int128)(-1) >> 5);
            // Right shifts are arithmetic, so the sign fills in and a negative value shifted by
            // 128 or more ends at -1. A left shift by 128 clears every bit instead of wrapping the
            // count.
            Assert.Equal((Int128)(-2), new Int128(0, -2) >> 64);
            Assert.Equal((Int128)(-1), (Int128)(-5) >> 200);
            Assert.Equal((Int128)0, (Int128)1 << 128);
            Assert.Equal((Int128)4, (Int128)6 & 12);
            Assert.Equal((Int128)14, (Int128)6 | 12);
            Assert.Equal((Int128)10, (Int128)6 ^ 12);
            Assert.Equal(new Int128(~5UL, -4), ~Big);
        }

        [Fact]
        public void Comparison()
        {
            Assert.True((Int128)(-1) < 0);
            Assert.True(Big > ulong.MaxValue);
            Assert.True(Int128.MinValue < Int128.MaxValue);
            Assert.Equal(-1, ((Int128)(-5)).CompareTo((Int128)3));
            Assert.Equal(1, Big.CompareTo((object)(Int128)1));
            Assert.True(Big.Equals((object)new Int128(5, 3)));
            // A boxed int is not an Int128, so Equals gives false even for the same value, and
            // CompareTo(object) with it throws.
            Assert.False(Big.Equals(5));
            Assert.Throws<ArgumentException>(() => Big.CompareTo((object)5));
        }

        [Fact]
        public void ToStringFormats()
        {
            Assert.Equal("-1234567", ((Int128)(-1234567)).ToString());
            // 3 * 18446744073709551616 + 5 = 55340232221128654853.
            Assert.Equal("55340232221128654853", Big.ToString());
            Assert.Equal("-1,234,567", ((Int128)(-1234567)).ToString("N", null));
            // Hex output has a 0x prefix and all 32 digits, high half first. Lowercase x still
            // gives uppercase digits.
            Assert.Equal("0x00000000000000030000000000000005", Big.ToString("X", null));
            Assert.Equal("0xFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF", ((Int128)(-1)).ToString("x", null));
            Assert.Equal("-170141183460469231731687303715884105728", Int128.MinValue.ToString());
        }

        [Fact]
        public void ParseAndTryParse()
        {
            // Leading and trailing spaces and a leading plus sign are accepted. The magnitude
            // 2^127 parses only with a minus sign, as MinValue.
            Assert.Equal(Big, Int128.Parse(" 55340232221128654853 "));
            Assert.Equal(Int128.MinValue, Int128.Parse("-170141183460469231731687303715884105728"));
            Assert.Equal(Int128.MaxValue, Int128.Parse("+170141183460469231731687303715884105727"));
            Assert.Throws<FormatException>(() => Int128.Parse(""));
            Assert.Throws<FormatException>(() => Int128.Parse("12a"));
            Assert.Throws<FormatException>(() => Int128.Parse("-"));
            Assert.Throws<ArgumentNullException>(() => Int128.Parse(null));
            Assert.Throws<OverflowException>(() => Int128.Parse("170141183460469231731687303715884105729"));
            Assert.Throws<OverflowException>(() => Int128.Parse("170141183460469231731687303715884105728"));
            // This 39-digit value exceeds even 2^128, so it must overflow rather than wrap.
            Assert.Throws<OverflowException>(() => Int128.Parse("400000000000000000000000000000000000000"));

            Int128 value;
            Assert.True(Int128.TryParse("-42", out value));
            Assert.Equal((Int128)(-42), value);
            Assert.False(Int128.TryParse("+170141183460469231731687303715884105728", out value));
            Assert.False(Int128.TryParse("1e5", out value));
            // A failed TryParse sets value to 0, not to what an earlier call stored.
            Assert.Equal((Int128)0, value);
        }

        [Fact]
        public void CastsAndConvertible()
        {
            Int128 v = -2;
            Assert.Equal(-2L, (long)v);
            // Casts wrap like the built-in integer casts: -2 becomes 2^64 - 2 as ulong and 0xFE as
            // byte.
            Assert.Equal(ulong.MaxValue - 1, (ulong)v);
            Assert.Equal((byte)0xFE, (byte)v);
            Assert.Equal('A', (char)(Int128)'A');
            Assert.Equal((Int128)300, (Int128)(ushort)300);

            Assert.Equal(-2, Convert.ToInt32(v));
            Assert.Equal((short)-2, Convert.ChangeType(v, typeof(short)));
            Assert.True(Convert.ToBoolean(v));
            Assert.Equal(255, Convert.ToByte((Int128)255));
            Assert.Throws<OverflowException>(() => Convert.ToByte((Int128)256));
            Assert.Throws<OverflowException>(() => Convert.ToUInt64(v));
            Assert.Throws<OverflowException>(() => Convert.ToInt64(Big));
            Assert.Throws<InvalidCastException>(() => Convert.ToDouble(v));
        }
    }
}

/*
 * Tests DeBinary round trips on sample types covering primitives, strings, enums, arrays, lists,
 * dictionaries, nested classes and structs. RoundTrip writes to a memory stream, records its
 * length and reads back from the start. Further cases check that MemberIgnore fields are skipped,
 * that null fields come back as empty values, and that a negative array length in the input raises
 * SerializeException.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Util.Tests
{
    public enum Color { Red, Green, Blue }

    public struct Point
    {
        public int x;
        public int y;
    }

    public class Inner
    {
        public string label;
    }

    public class Sample
    {
        public short s;
        public int i;
        public long l;
        public float f;
        public double d;
        public bool b;
        public string str;
        public Color color;
        public int[] array;
        public List<string> list;
        public Dictionary<string, int> dict;
        public Inner inner;
        public Point point;
    }

    public class WithIgnored
    {
        public int a;
        /// <summary>
        /// Marked MemberIgnore, so the serializer writes and reads only a and b.
        /// </summary>
        [MemberIgnore] public int skipped;
        public int b;
    }

    public class WithArray
    {
        public int[] values;
    }

    public class DeBinaryTests
    {
        /// <summary>
        /// length is the number of bytes the serializer wrote, which lets a test check the size of
        /// the output.
        /// </summary>
        static T RoundTrip<T>(T obj, out long length)
        {
            var ms = new MemoryStream();
            DeBinary.Serializer.Serialize(obj, new BinaryWriter(ms));
            length = ms.Length;
            // Rewinds so the reader starts at the first byte written.
            ms.Position = 0;
            return DeBinary.Deserializer.Deserialize<T>(new BinaryReader(ms));
        }

        [Fact]
        public void ObjectComesBackEqual()
        {
            // The values exercise negative numbers, a long above 32 bits, non-ASCII text and a
            // negative struct field.
            var src = new Sample {
                s = -3, i = 123456, l = 1L << 40, f = 1.5f, d = -2.25, b = true, str = "héllo",
                color = Color.Blue, array = new[] { 4, 5, 6 }, list = new List<string> { "x", "y" },
                dict = new Dictionary<string, int> { { "one", 1 }, { "two", 2 } },
                inner = new Inner { label = "in" }, point = new Point { x = 7, y = -8 },
            };
            long length;
            Sample back = RoundTrip(src, out length);
            Assert.Equal(src.s, back.s);
            Assert.Equal(src.i, back.i);
            Assert.Equal(src.l, back.l);
            Assert.Equal(src.f, back.f);
            Assert.Equal(src.d, back.d);
            Assert.True(back.b);
            Assert.Equal(src.str, back.str);
            Assert.Equal(Color.Blue, back.color);
            Assert.Equal(src.array, back.array);
            Assert.Equal(src.list, back.list);
            Assert.Equal(src.dict, back.dict);
            Assert.Equal("in", back.inner.label);
            Assert.Equal(src.point, back.point);
        }

        [Fact]
        public void IgnoredMemberIsNeitherWrittenNorRead()
        {
            long length;
            WithIgnored back = RoundTrip(new WithIgnored { a = 1, skipped = 99, b = 2 }, out length);
            // Two ints of four bytes each give 8; writing the ignored field as well would make it
            // 12.
            Assert.Equal(8, length);
            Assert.Equal(1, back.a);
            Assert.Equal(0, back.skipped);
            Assert.Equal(2, back.b);
        }

        [Fact]
        public void NullFieldsAndElementsComeBackEmpty()
        {
            long length;
            // Every field except list is left null or default, and the list holds a null element.
            Sample back = RoundTrip(new Sample { list = new List<string> { null, "z" } }, out length);
            // Null strings, arrays, dictionaries and nested objects come back as empty instances
            // rather than null, and the null list element comes back as "".
            Assert.Equal("", back.str);
            Assert.Empty(back.array);
            Assert.Equal(new[] { "", "z" }, back.list);
            Assert.Empty(back.dict);
            Assert.Equal("", back.inner.label);
        }

        [Fact]
        public void NegativeArrayLengthThrows()
        {
            var ms = new MemoryStream();
            // The stream holds only an Int32 of -1, which is read where the length of values is
            // expected.
            new BinaryWriter(ms).Write(-1);
            ms.Position = 0;
            Assert.Throws<SerializeException>(() => DeBinary.Deserializer.Deserialize<WithArray>(new BinaryReader(ms)));
        }
    }
}

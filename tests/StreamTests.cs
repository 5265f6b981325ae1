/*
 * Tests OutStream and InStream by writing values of each supported type in sequence, including
 * ISerializable lists and dictionaries, and reading them back equal in the same order. Msg
 * marshals an id and text, and its Equals and GetHashCode compare by content so restored lists and
 * dictionary keys match newly built instances. BadMsg fails on reading, which checks that ReadList
 * turns an element failure into SerializeException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Util.Tests
{
    public class Msg : ISerializable
    {
        public int id;
        public string text = "";

        /// <summary>
        /// Writes id and then text; Unmarsh must read them back in this same order.
        /// </summary>
        public OutStream Marsh(OutStream os)
        {
            os.Write(id);
            os.Write(text);
            return os;
        }

        public InStream Unmarsh(InStream os)
        {
            id = os.ReadInt32();
            text = os.ReadString();
            return os;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Msg;
            return other != null && other.id == id && other.text == text;
        }

        /// <summary>
        /// Equal Msgs share an id, so hashing by id alone keeps dictionary lookup consistent with
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return id;
        }
    }

    public class BadMsg : ISerializable
    {
        public OutStream Marsh(OutStream os)
        {
            return os;
        }

        public InStream Unmarsh(InStream os)
        {
            // Every attempt to read a BadMsg ends here with an exception.
            throw new InvalidOperationException("bad");
        }
    }

    public class StreamTests
    {
        [Fact]
        public void ValuesReadBackAsWritten()
        {
            var ms = new MemoryStream();
            var os = new OutStream(ms);
            os.Write(true);
            os.Write(-42);
            os.Write(-(1L << 50));
            os.Write(3.25f);
            os.Write(-1e100);
            os.WriteChar('Ж');
            os.Write("grüße 世界");
            os.Write(new byte[] { 0, 255, 7 });
            os.Write(new List<Msg> { new Msg { id = 1, text = "a" }, new Msg { id = 2, text = "b" } });
            os.Write(new Dictionary<Msg, Msg> { { new Msg { id = 3 }, new Msg { id = 4, text = "d" } } });

            // Reads from a copy of the written bytes, starting at position 0.
            var input = new InStream(new MemoryStream(ms.ToArray()));
            Assert.True(input.ReadBoolean());
            Assert.Equal(-42, input.ReadInt32());
            Assert.Equal(-(1L << 50), input.ReadInt64());
            Assert.Equal(3.25f, input.ReadSingle());
            Assert.Equal(-1e100, input.ReadDouble());
            // A non-ASCII char and string check that multi-byte characters survive the round trip.
            Assert.Equal('Ж', input.ReadChar());
            Assert.Equal("grüße 世界", input.ReadString());
            Assert.Equal(new byte[] { 0, 255, 7 }, input.ReadOtect());
            Assert.Equal(new List<Msg> { new Msg { id = 1, text = "a" }, new Msg { id = 2, text = "b" } }, input.ReadList<Msg>());
            var dict = input.ReadDictionary<Msg, Msg>();
            // Looking up a freshly built key with id 3 works because Msg compares by content.
            Assert.Equal(new Msg { id = 4, text = "d" }, dict[new Msg { id = 3 }]);
        }

        [Fact]
        public void FailingElementMakesReadListThrow()
        {
            var ms = new MemoryStream();
            new OutStream(ms).Write(new List<BadMsg> { new BadMsg() });
            var input = new InStream(new MemoryStream(ms.ToArray()));
            // The InvalidOperationException thrown by Unmarsh surfaces as a SerializeException.
            Assert.Throws<SerializeException>(() => input.ReadList<BadMsg>());
        }
    }
}

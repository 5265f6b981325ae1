/*
 * Reads back the binary format that OutStream writes. Integers and chars are decoded little-endian
 * byte by byte, and booleans are four-byte integers. Strings and byte arrays carry a four-byte
 * length prefix, and collections are a count followed by each element's own Unmarsh. Short reads
 * and decode failures in the integer and char readers surface as SerializeException.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// 输入流
    /// </summary>
    public sealed class InStream
    {
        private BinaryReader m_reader;

        public InStream(Stream reader)
        {
            // ReadOtect reads its length prefix through this BinaryReader's ReadInt32, which is
            // also little-endian.
            m_reader = new BinaryReader(reader);
        }

        public bool ReadBoolean()
        {
            // Only the exact value 1 reads as true; 0 and every other integer read as false.
            return ReadInt32() == 1;
        }

        public char ReadChar()
        {
            try
            {
                byte[] bytes = m_reader.ReadBytes(2);
                // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so
                // the length is checked here.
                if (bytes.Length < 2)
                    throw new SerializeException();
                char value = '\0';
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // Example: the bytes 0x41, 0x00 give 0x0041, which is 'A'.
                    value = (char)(value | (bytes[i] << (i * 8)));
                }
                return value;
            }
            catch (Exception)
            {
            }
            // Every failure inside the try is swallowed and replaced by a new SerializeException
            // here, including the one thrown for a short read.
            throw new SerializeException();
        }

        public int ReadInt32()
        {
            try
            {
                byte[] bytes = m_reader.ReadBytes(4);
                if (bytes.Length < 4)
                    throw new SerializeException();
                int value = 0;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // Example: 0x01 0x02 0x00 0x00 gives 0x0201, which is 513; FF FF FF FF gives
                    // -1 because the last byte lands in the sign bit.
                    value |= bytes[i] << (i * 8);
                }
                return value;
            }
            catch (Exception)
            {
            }
            throw new SerializeException();
        }

        public long ReadInt64()
        {
            try
            {
                byte[] bytes = m_reader.ReadBytes(8);
                if (bytes.Length < 8)
                    throw new SerializeException();
                long value = 0;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // The byte is cast to long before shifting because an int shift count is taken
                    // mod 32; without the cast, bytes 4 to 7 would fold onto bytes 0 to 3.
                    value |= (long)bytes[i] << (i * 8);
                }
                return value;
            }
            catch (Exception)
            {
            }
            throw new SerializeException();
        }

        public float ReadSingle()
        {
            // BitConverter uses the platform byte order, the same as OutStream.WriteSingle.
            return BitConverter.ToSingle(m_reader.ReadBytes(4), 0);
        }

        public double ReadDouble()
        {
            return BitConverter.ToDouble(m_reader.ReadBytes(8), 0);
        }

        public string ReadString()
        {
            byte[] value = ReadOtect();
            // A zero or negative length comes back as null and is turned into an empty string.
            return value == null ? "" : Encoding.UTF8.GetString(value);
        }

        public byte[] ReadOtect()
        {
            int size = m_reader.ReadInt32();
            // For a size of zero or less, only the four-byte prefix is consumed.
            return size > 0 ? m_reader.ReadBytes(size) : null;
        }

        public void Read(ISerializable value)
        {
            value.Unmarsh(this);
        }

        public void Read<E>(List<E> value) where E : ISerializable, new()
        {
            // A zero or negative count adds nothing.
            int count = ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                try
                {
                    E obj = new E();
                    obj.Unmarsh(this);
                    value.Add(obj);
                }
                catch (Exception ex)
                {
                    Console.Write(ex.StackTrace);
                    // Elements read before the failure stay in the list the caller passed.
                    throw new SerializeException();
                }
            }
        }

        public void Read<E>(LinkedList<E> value) where E : ISerializable, new()
        {
            int count = ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                try
                {
                    E obj = new E();
                    obj.Unmarsh(this);
                    value.AddLast(obj);    
                }
                catch (Exception ex)
                {
                    Console.Write(ex.StackTrace);
                    throw new SerializeException();
                }
            }
        }

        public void Read<K, V>(Dictionary<K, V> value) where K : ISerializable, new() where V : ISerializable, new()
        {
            int count = ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                try
                {
                    K key = new K();
                    key.Unmarsh(this);
                    V val = new V();
                    val.Unmarsh(this);
                    // The indexer lets a repeated key overwrite the earlier value instead of
                    // throwing.
                    value[key] = val;
                }
                catch (Exception ex)
                {
                    Console.Write(ex.StackTrace);
                    throw new SerializeException();
                }
            }
        }

        public List<E> ReadList<E>() where E : ISerializable, new()
        {
            var list = new List<E>();
            Read(list);
            return list;
        }

        public LinkedList<E> ReadLinkedList<E>() where E : ISerializable, new()
        {
            var list = new LinkedList<E>();
            Read(list);
            return list;
        }

        public Dictionary<K, V> ReadDictionary<K, V>() where K : ISerializable, new() where V: ISerializable, new()
        {
            var dict = new Dictionary<K, V>();
            Read(dict);
            return dict;
        }
    }
}

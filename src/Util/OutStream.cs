/*
 * Writes the binary format that InStream reads back. Integers and chars are split into
 * little-endian bytes by hand, booleans go out as a four-byte 1 or 0, and floats use BitConverter.
 * Strings are UTF-8 bytes behind a four-byte length, and collections write a count and then call
 * Marsh on each element. The Write overloads only forward to the typed methods, so callers can
 * pick by argument type.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// 输出流
    /// </summary>
    public sealed class OutStream
    {
        /// <summary>
        /// The writer is public, so callers can write to it directly, outside this format.
        /// </summary>
        public BinaryWriter m_os;

        public OutStream(Stream os)
        {
            m_os = new BinaryWriter(os);
        }

        public void WriteBoolean(bool value)
        {
            WriteInt32(value ? 1 : 0);
        }

        public void WriteChar(char value)
        {
            try
            {
                byte[] bytes = new byte[2];
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // Example: 'A' (0x0041) is written as 0x41, 0x00.
                    bytes[i] = (byte)((value >> (i * 8)) & 0xFF);
                }
                m_os.Write(bytes);
            }
            catch (Exception)
            {
                // Any stream error is replaced by a SerializeException, and the original exception
                // is not kept.
                throw new SerializeException();
            }
        }

        public void WriteShort(short value)
        {
            try
            {
                byte[] bytes = new byte[2];
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // Negative values keep their two's-complement bytes: -2 is written as FE FF.
                    bytes[i] = (byte)((value >> (i * 8)) & 0xFF);
                }
                m_os.Write(bytes);
            }
            catch (Exception)
            {
                throw new SerializeException();
            }
        }

        public void WriteInt32(int value)
        {
            try
            {
                byte[] bytes = new byte[4];
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // Example: 513 is written as 01 02 00 00. For -1, >> keeps the sign and & 0xFF
                    // keeps the low byte, giving FF FF FF FF.
                    bytes[i] = (byte)((value >> (i * 8)) & 0xFF);
                }
                m_os.Write(bytes);
            }
            catch (Exception)
            {
                throw new SerializeException();
            }
        }

        public void WriteInt64(long value)
        {
            try
            {
                byte[] bytes = new byte[8];
                for (int i = 0; i < bytes.Length; ++i)
                {
                    bytes[i] = (byte)((value >> (i * 8)) & 0xFF);
                }
                m_os.Write(bytes);
            }
            catch (Exception)
            {
                throw new SerializeException();
            }
        }

        public void WriteSingle(float value)
        {
            // Exactly four bytes in the platform byte order, with no prefix, matching
            // InStream.ReadSingle.
            m_os.Write(BitConverter.GetBytes(value));
        }

        public void WriteDouble(double value)
        {
            m_os.Write(BitConverter.GetBytes(value));
        }

        public void WriteString(string value)
        {
            // An empty string writes only a zero length, which ReadString turns back into "".
            WriteOtect(Encoding.UTF8.GetBytes(value));
        }

        public void WriteOtect(byte[] value)
        {
            WriteOtect(value, 0, value.Length);
        }

        public void WriteOtect(byte[] value, int offset, int length)
        {
            // The length is clamped to the bytes after offset. Example: a 10-byte array with
            // offset 4 and length 10 gives 10 > 14 false, so 6 bytes are written.
            int len = value.Length > offset + length ? length : value.Length - offset;
            // BinaryWriter.Write(int) writes four little-endian bytes, matching the prefix
            // InStream.ReadOtect reads.
            m_os.Write(len);
            m_os.Write(value, offset, len);
        }

        public void Write(ISerializable value)
        {
            value.Marsh(this);
        }

        public void WriteList<E>(List<E> value) where E : ISerializable
        {
            // The count goes first so the reader knows how many elements to Unmarsh.
            WriteInt32(value.Count);
            foreach (E ele in value)
            {
                Write(ele);
            }
        }

        public void WriteLinkedList<E>(LinkedList<E> value) where E : ISerializable
        {
            WriteInt32(value.Count);
            foreach (E ele in value)
            {
                Write(ele);
            }
        }

        public void WriteDictionary<K, V>(Dictionary<K, V> value) where K : ISerializable where V : ISerializable
        {
            WriteInt32(value.Count);
            // Pairs are written in the dictionary's enumeration order, each as key then value;
            // InStream stores them by key.
            foreach (KeyValuePair<K, V> kv in value)
            {
                Write(kv.Key);
                Write(kv.Value);
            }
        }

        public void Write(bool value)
        {
            WriteBoolean(value);
        }

        public void Write(int value)
        {
            WriteInt32(value);
        }

        public void Write(long value)
        {
            WriteInt64(value);
        }

        public void Write(float value)
        {
            WriteSingle(value);
        }

        public void Write(double value)
        {
            WriteDouble(value);
        }

        public void Write(string value)
        {
            WriteString(value);
        }

        public void Write(byte[] value)
        {
            WriteOtect(value);
        }

        public void Write<E>(List<E> value) where E : ISerializable
        {
            WriteList(value);
        }

        public void Write<E>(LinkedList<E> value) where E : ISerializable
        {
            WriteLinkedList(value);
        }

        public void Write<K, V>(Dictionary<K, V> value) where K : ISerializable where V : ISerializable
        {
            WriteDictionary(value);
        }
    }
}

/*
 * Writes a value to a BinaryWriter in the layout Deserializer reads: strings and numbers with
 * BinaryWriter's own encodings, bools and enums as 32-bit integers, arrays, List<> and
 * Dictionary<,> as an Int32 count followed by their elements, and other classes and non-generic
 * structs as their public instance fields in metadata token order. SerializeValue picks the case
 * from the value's runtime type and recurses for each nested value. Null elements, values and
 * fields go through OrEmpty first, since the format has no marker for null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DeBinary{
	public class Serializer
	{
        public static void Serialize(object obj, BinaryWriter os)
		{
            (new Serializer()).SerializeValue(obj, os);
		}

        private void SerializeValue(object obj, BinaryWriter os)
		{
			// The runtime type, not a field's declared type, selects the encoding.
			Type type = obj.GetType();
			if (type == typeof(string)) 
			{
                os.Write((string) obj);
				return;
			}
			if (type == typeof(Int16)) 
			{
                os.Write((Int16)obj);
				return;
			}
			if (type == typeof(Int32)) 
			{
                os.Write((Int32)obj);
				return;
			}
			if (type == typeof(Int64)) 
			{
                os.Write((Int64)obj);
				return;
			}
			if (type == typeof(Single)) 
			{
                os.Write((Single)obj);
				return;
			}
			if (type == typeof(Double)) 
			{
                os.Write((Double)obj);
				return;
			}
			if (type == typeof(Boolean)) 
			{
                os.Write((Boolean)obj ? 1 : 0);
				return;
			}
			if (type.BaseType == typeof(Enum)) 
			{
                os.Write((Int32)obj);
				return;
			}
			if (type.IsArray) 
			{
				SerializeArray (obj, os);
				return;
			}

			if (type.IsClass || type.IsValueType) 
			{
				if (type.IsGenericType) {
					Type definition = type.GetGenericTypeDefinition();
					if(definition == typeof(List<>)) {
						SerializeList (obj, os);
						return;
					}else if(definition == typeof(Dictionary<,>))
					{
						SerializeMap (obj, os);
						return;
					}else {
						if(type.IsClass) {
                            SerializeObject(obj, os);
							return ;
						}else {
							throw new Exception("Not support type!");
						}
					}
				}else {
                    SerializeObject(obj, os);
					return ;
				}
			}
			throw new InvalidOperationException ("unsupport type: " + type.Name);
		}

		private void SerializeArray(object obj, BinaryWriter os)
		{
			Array args = obj as Array;
			// The count comes before the elements so the reader knows how many to read; an empty
			// array writes only the count 0.
			os.Write (args.Length);
			Type elementType = obj.GetType().GetElementType();
			for (int i = 0; i < args.Length; i++) {
				object value = args.GetValue(i);
                SerializeValue(OrEmpty(value, elementType), os);
			}
		}
		
		private void SerializeList(object obj, BinaryWriter os)
		{
			IList list = obj as IList;
			os.Write (list.Count);
			Type elementType = obj.GetType().GetGenericArguments()[0];
			for (int i = 0; i < list.Count; i++) {
				object value = list[i];
                SerializeValue(OrEmpty(value, elementType), os);
			}
		}
		
		private void SerializeMap(object obj, BinaryWriter os)
		{
			IDictionary map = obj as IDictionary;
			os.Write (map.Count);
			// Entries are written in the dictionary's enumeration order; keys skip OrEmpty because
			// Dictionary<,> does not accept null keys.
			IEnumerator entries = map.GetEnumerator ();
			Type valueType = obj.GetType().GetGenericArguments()[1];
			while (entries.MoveNext ()) {				
				DictionaryEntry entry = (DictionaryEntry)entries.Current;
                SerializeValue(entry.Key, os);
                SerializeValue(OrEmpty(entry.Value, valueType), os);
			}
		}
		
        private void SerializeObject(object obj, BinaryWriter os)
		{
            // This query and ordering must match DeserializeObject's, or values would be read back
            // into the wrong fields.
            var fields = from m in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                         orderby m.MetadataToken
                         select m;
            foreach (var it in fields)
            {
                if (it.IsDefined(typeof(Util.MemberIgnoreAttribute), true))
                {
                    continue;
                }
                object o = it.GetValue(obj);
                SerializeValue(OrEmpty(o, it.FieldType), os);
            }
		}

		/// <summary>
		/// The format has no null, so a null is written as the empty value of its declared type.
		/// </summary>
		private static object OrEmpty(object value, Type type)
		{
			// For example, a null string field writes "", and a null int[] or List<int> writes
			// only the count 0, so after a round trip these come back empty rather than null.
			if (value != null)
				return value;
			if (type == typeof(string))
				return "";
			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);
			return Activator.CreateInstance(type);
		}
	}
}

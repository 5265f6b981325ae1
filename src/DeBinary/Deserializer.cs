/*
 * Rebuilds a value from a BinaryReader by dispatching on the requested type. Strings and numbers
 * are read directly, bools and enums as 32-bit integers, arrays, List<> and Dictionary<,> as a
 * count followed by their elements, and other classes and non-generic structs field by field. Each
 * nested value recurses through ConvertToType, so the bytes must be in the order Serializer wrote
 * them; a type outside these cases throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DeBinary
{
    public class Deserializer
    {
        public static T Deserialize<T>(BinaryReader os)
        {
            return (T) Deserialize(os, typeof(T));
        }
        public static object Deserialize(BinaryReader os, Type type)
        {
            return (new Deserializer()).ConvertToType(type, os);
        }
        private object DeserializeObject(Type destType,BinaryReader os)
        {
            object obj = Activator.CreateInstance(destType);
            // Public instance fields are visited in metadata token order, the same query
            // Serializer uses, so both sides agree on field order; properties and non-public
            // fields are never read.
            var fields = from m in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                         orderby m.MetadataToken
                         select m;
            foreach(var it in fields)
            {
                // An ignored field consumes no bytes and keeps whatever value the constructor gave
                // it.
                if (it.IsDefined(typeof(Util.MemberIgnoreAttribute), true))
                {
                    continue;
                }
				Type memType = it.FieldType;
				object o = ConvertToType (memType, os);
				it.SetValue (obj, o);
            }
            return obj;
        }

		private object ConvertToType(Type type, BinaryReader os)
		{
			// String is matched first because it is also a class and would otherwise reach
			// DeserializeObject.
			if (type == typeof(string)) 
			{
				return os.ReadString ();
			}
			if (type == typeof(Int16)) 
			{
				return os.ReadInt16 ();
			}
			if (type == typeof(Int32)) 
			{
                return os.ReadInt32();
			}
			if (type == typeof(Int64)) 
			{
                return os.ReadInt64();
			}
			if (type == typeof(Single)) 
			{
                return os.ReadSingle();
			}
			if (type == typeof(Double)) 
			{
                return os.ReadDouble();
			}
			if (type == typeof(Boolean)) 
			{
                // A bool takes four bytes, and only the value 1 reads as true, so a stored 2 gives
                // false.
                return os.ReadInt32() == 1;
			}
			// Enums are tested before the value-type branch below, which would otherwise treat
			// them as structs.
			if (type.BaseType == typeof(Enum)) 
			{
                return Enum.ToObject(type, os.ReadInt32());
			}
			if (type.IsArray || type == typeof(Array)) 
			{
				return ConvertToArray (type, os);
			}
			
			if (type.IsClass || type.IsValueType) 
			{
				if (type.IsGenericType) {
					Type definition = type.GetGenericTypeDefinition();
					if(definition == typeof(List<>)) {
						return ConvertToList(type, os);
					}else if(definition == typeof(Dictionary<,>)) {
						return ConvertToDict(type, os);
					}else {
						if(type.IsClass) {
                            return DeserializeObject(type, os);
						}else {
							throw new Exception("Not support type!");
						}
					}
				}else {
                    return DeserializeObject(type, os);
				}
			}
			throw new Exception ("Not support type!");
		}

		private object ConvertToArray(Type type , BinaryReader os){
			// A count of 0 gives an empty array; a negative count throws before any element is
			// read.
			int count = os.ReadInt32 ();
			if (count < 0)
			{
				throw new Util.SerializeException("Invalid array length: " + count);
			}
			Type elementType = type.GetElementType ();
			ArrayList items = new ArrayList ();
			for (int i = 0; i < count; i++) 
			{
				items.Add( ConvertToType(elementType, os));
			}
			Array values = Array.CreateInstance (elementType, items.Count);
			items.CopyTo (values);

			return values;
		}

		private object ConvertToList(Type type, BinaryReader os)
		{
			int count = os.ReadInt32 ();

			IList values = (IList) Activator.CreateInstance(type);
			Type[] genericTypes = type.GetGenericArguments ();
			for (int i=0; i<count; i++) 
			{
				values.Add( ConvertToType (genericTypes [0], os));
			}

			return values;
		}

		private object ConvertToDict(Type type ,BinaryReader os){

			int count = os.ReadInt32 ();

			IDictionary dict = (IDictionary) Activator.CreateInstance(type);

			Type[] genericTypes = type.GetGenericArguments ();
			// Each entry is a key followed by its value; because the indexer is used, a repeated
			// key keeps the value read last.
			for (int i = 0; i < count; i++) {
				object key = ConvertToType(genericTypes[0], os);
				object value = ConvertToType(genericTypes[1], os);
				dict [key] = value;
			}
			return dict;
		}

    }
}

/*
 * Extension methods that write and read the save format with BinaryWriter and BinaryReader. The
 * public helpers cover enums, arrays, class lists, nullable strings and the vector and rectangle
 * types. WriteClass and ReadClass hand off to a reflective pair, WriteValue and ReadValue, which
 * walks public instance fields and recurses into lists and nested classes. No field names are
 * stored, so reading must follow exactly the order and types used in writing. Running out of data
 * partway throws from the underlying reader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Metrogue
{
	/// <summary>
	/// Readers and writers for the save format. Arrays, lists, strings and classes written here are
	/// null-aware: a count of -1 or a false flag stands for null.
	/// </summary>
	public static class BinaryExtensions
	{
		public static void WriteEnum<T>(this BinaryWriter bw, T value) where T : struct, Enum
		{
			// Stored as a 32-bit int; an enum value outside the int range makes Convert.ToInt32
			// throw.
			bw.Write(Convert.ToInt32(value));
		}

		public static T ReadEnum<T>(this BinaryReader br) where T : struct, Enum
		{
			// Any stored int is accepted, even one that names no member of T.
			return (T)Enum.ToObject(typeof(T), br.ReadInt32());
		}

		public static void WriteArray<T>(this BinaryWriter bw, Action<BinaryWriter, T> write, T[] array)
		{
			// A null array writes only -1, and an empty one writes 0, so the two stay distinct.
			// The caller supplies the writer for each element.
			bw.Write(array == null ? -1 : array.Length);
			if (array != null) {
				foreach (T e in array) {
					write(bw, e);
				}
			}
		}

		public static T[] ReadArray<T>(this BinaryReader br, Func<BinaryReader, T> read)
		{
			int count = br.ReadInt32();
			// Only a negative count means null; a count of 0 gives an empty array.
			if (count < 0) {
				return null;
			}
			var array = new T[count];
			for (int i = 0; i < count; i++) {
				array[i] = read(br);
			}
			return array;
		}

		/// <summary>
		/// A null flag, then the public instance fields in GetFields order.
		/// </summary>
		public static void WriteClass<T>(this BinaryWriter bw, T obj) where T : class
		{
			// WriteFields writes the null flag itself, so a null obj takes one byte.
			WriteFields(bw, obj);
		}

		/// <summary>
		/// The factory only makes the empty object (called only when one was written); it is then
		/// filled from the stream.
		/// </summary>
		public static T ReadClass<T>(this BinaryReader br, Func<BinaryReader, T> factory) where T : class
		{
			// The factory runs only after a true flag. Its object's public fields are then
			// overwritten from the stream in GetFields order.
			return br.ReadBoolean() ? (T)ReadFields(br, factory(br)) : null;
		}

		public static void WriteClassList<T>(this BinaryWriter bw, List<T> list) where T : class
		{
			// A null list writes -1; each element then carries its own null flag.
			bw.Write(list == null ? -1 : list.Count);
			if (list != null) {
				foreach (T e in list) {
					bw.WriteClass(e);
				}
			}
		}

		public static List<T> ReadClassList<T>(this BinaryReader br, Func<BinaryReader, T> factory) where T : class
		{
			int count = br.ReadInt32();
			if (count < 0) {
				return null;
			}
			// Elements keep their own null flags, so the list can hold nulls even though its count
			// is not negative.
			var list = new List<T>(count);
			for (int i = 0; i < count; i++) {
				list.Add(br.ReadClass(factory));
			}
			return list;
		}

		public static void WriteNullableString(this BinaryWriter bw, string s)
		{
			// A flag byte, then the string in BinaryWriter's length-prefixed form.
			bw.Write(s != null);
			if (s != null) {
				bw.Write(s);
			}
		}

		public static string ReadNullableString(this BinaryReader br)
		{
			return br.ReadBoolean() ? br.ReadString() : null;
		}

		public static void Write(this BinaryWriter bw, IVector2 v)
		{
			// Written as x then y; the reader expects the same order.
			bw.Write(v.x);
			bw.Write(v.y);
		}

		public static IVector2 ReadIVector2(this BinaryReader br)
		{
			return new IVector2(br.ReadInt32(), br.ReadInt32());
		}

		public static void Write(this BinaryWriter bw, FVector2 v)
		{
			bw.Write(v.x);
			bw.Write(v.y);
		}

		public static FVector2 ReadFVector2(this BinaryReader br)
		{
			return new FVector2(br.ReadSingle(), br.ReadSingle());
		}

		public static void Write(this BinaryWriter bw, Rectangle r)
		{
			// Written in the order x, y, width, height, which ReadRectangle's constructor call
			// follows.
			bw.Write(r.x);
			bw.Write(r.y);
			bw.Write(r.width);
			bw.Write(r.height);
		}

		public static Rectangle ReadRectangle(this BinaryReader br)
		{
			return new Rectangle(br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
		}

		/// <summary>
		/// Only public instance fields are saved, so private and static state is not saved.
		/// </summary>
		private const BindingFlags FieldFlags = BindingFlags.Public | BindingFlags.Instance;

		/// <summary>
		/// Writes one field or element by its declared type; any other class is written as a null
		/// flag and its own fields. ReadValue reads the same layout.
		/// </summary>
		private static void WriteValue(BinaryWriter bw, Type type, object value)
		{
			// The branch is chosen by the declared type, not the runtime value, and ReadValue must
			// test types in the same order.
			if (type == typeof(int)) bw.Write((int)value);
			else if (type == typeof(float)) bw.Write((float)value);
			else if (type == typeof(bool)) bw.Write((bool)value);
			else if (type == typeof(byte)) bw.Write((byte)value);
			else if (type == typeof(string)) bw.WriteNullableString((string)value);
			else if (type.IsEnum) bw.Write(Convert.ToInt32(value));
			else if (type == typeof(IVector2)) bw.Write((IVector2)value);
			else if (type == typeof(FVector2)) bw.Write((FVector2)value);
			else if (type == typeof(Rectangle)) bw.Write((Rectangle)value);
			else if (type == typeof(Color32S)) {
				// Four bytes, in the order r, g, b, a, matching the reader's constructor
				// arguments.
				var c = (Color32S)value;
				bw.Write(c.r);
				bw.Write(c.g);
				bw.Write(c.b);
				bw.Write(c.a);
			}
			else if (typeof(IList).IsAssignableFrom(type)) {
				var list = (IList)value;
				bw.Write(list == null ? -1 : list.Count);
				if (list != null) {
					Type elementType = ElementType(type);
					foreach (object e in list) {
						WriteValue(bw, elementType, e);
					}
				}
			}
			else WriteFields(bw, value);
		}

		private static void WriteFields(BinaryWriter bw, object obj)
		{
			// A null object writes only false, and no field values follow.
			bw.Write(obj != null);
			if (obj != null) {
				foreach (FieldInfo f in obj.GetType().GetFields(FieldFlags)) {
					WriteValue(bw, f.FieldType, f.GetValue(obj));
				}
			}
		}

		private static object ReadValue(BinaryReader br, Type type)
		{
			if (type == typeof(int)) return br.ReadInt32();
			if (type == typeof(float)) return br.ReadSingle();
			if (type == typeof(bool)) return br.ReadBoolean();
			if (type == typeof(byte)) return br.ReadByte();
			if (type == typeof(string)) return br.ReadNullableString();
			// Enums are rebuilt from their Int32 without any check that the value is defined.
			if (type.IsEnum) return Enum.ToObject(type, br.ReadInt32());
			if (type == typeof(IVector2)) return br.ReadIVector2();
			if (type == typeof(FVector2)) return br.ReadFVector2();
			if (type == typeof(Rectangle)) return br.ReadRectangle();
			if (type == typeof(Color32S)) return new Color32S(br.ReadByte(), br.ReadByte(), br.ReadByte(), br.ReadByte());
			if (typeof(IList).IsAssignableFrom(type)) {
				int count = br.ReadInt32();
				// A negative count gives a null list; 0 gives an empty one.
				if (count < 0) {
					return null;
				}
				Type elementType = ElementType(type);
				// Arrays are created at full size and filled by index. Other lists are built with
				// their parameterless constructor and appended to.
				IList list = type.IsArray ? Array.CreateInstance(elementType, count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < count; i++) {
					object e = ReadValue(br, elementType);
					if (type.IsArray) list[i] = e; else list.Add(e);
				}
				return list;
			}
			// Nested classes are created with Activator.CreateInstance, so they need a public
			// parameterless constructor.
			return br.ReadBoolean() ? ReadFields(br, Activator.CreateInstance(type)) : null;
		}

		private static object ReadFields(BinaryReader br, object obj)
		{
			foreach (FieldInfo f in obj.GetType().GetFields(FieldFlags)) {
				// Each field's value is read by its declared type, in the same GetFields order
				// WriteFields used.
				f.SetValue(obj, ReadValue(br, f.FieldType));
			}
			return obj;
		}

		private static Type ElementType(Type listType)
		{
			// For a generic list, the first generic argument is taken as the element type.
			return listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
		}
	}
}

using System;
using System.IO;
using System.Reflection;

namespace Utility
{
	/// <summary>
	/// Turns a Binarizable into Base64 text and back; the text starts with the format version, which
	/// picks the reader method.
	/// </summary>
	public static class Binarizer
	{
		public static string Serialize(Binarizable obj)
		{
			Type type = obj.GetType();
			int version = (int)type.GetField("Version", BindingFlags.Public | BindingFlags.Static).GetValue(null);
			using (var stream = new MemoryStream())
			using (var bw = new BinaryWriter(stream)) {
				bw.Write(version);
				type.GetMethod("SerializeV" + version).Invoke(obj, new object[] { bw });
				bw.Flush();
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Throws on bad Base64, an unknown version or data that ends too early.
		/// </summary>
		public static T Deserialize<T>(string text) where T : Binarizable
		{
			using (var br = new BinaryReader(new MemoryStream(Convert.FromBase64String(text)))) {
				int version = br.ReadInt32();
				MethodInfo method = typeof(T).GetMethod("DeserializeV" + version, BindingFlags.Public | BindingFlags.Static);
				if (method == null) {
					throw new InvalidDataException("Unknown save version " + version);
				}
				return (T)method.Invoke(null, new object[] { br });
			}
		}
	}
}

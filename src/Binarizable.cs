namespace Utility
{
	/// <summary>
	/// Marks a class Binarizer can save: it has a static int Version, an instance
	/// SerializeV{Version}(BinaryWriter) and a static DeserializeV{Version}(BinaryReader).
	/// </summary>
	public interface Binarizable
	{
	}
}

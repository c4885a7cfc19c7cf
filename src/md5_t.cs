using System.IO;

/// <summary>
/// Holds a fixed 16-byte MD5 value read from a binary stream.
/// </summary>
public class md5_t
{
	public const int MD5_SIZE = 16;
	public byte[] data;
	public uint size()
	{
		return MD5_SIZE;
	}

	public byte[] begin()
	{
		return data;
	}
	public void unmarshal(BinaryReader br)
	{
		// ReadBytes may return fewer than 16 bytes at end of stream, but size() still reports 16.
		data = br.ReadBytes(MD5_SIZE);
	}
}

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
		// A stream that ends before sixteen bytes throws, as BinaryReader's other reads do.
		data = br.ReadBytes(MD5_SIZE);
		if (data.Length < MD5_SIZE)
		{
			throw new EndOfStreamException();
		}
	}
}

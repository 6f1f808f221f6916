/*
 * Reads bytes into an array slice or a ByteBuffer, returning an int.
 */
namespace armi4net

{
	public interface IReadDataStream
	{
		int read(byte[] buffer, int offset, int length);
		int read(ByteBuffer buffer);
	}
}

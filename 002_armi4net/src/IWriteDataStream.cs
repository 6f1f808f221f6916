/*
 * Sends bytes from an array slice or a ByteBuffer, returning an int.
 */
namespace armi4net

{
	public interface IWriteDataStream
	{
		int send(byte[] buffer, int offset, int length);
		int send(ByteBuffer buffer);
	}
}

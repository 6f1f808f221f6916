/*
 * Maps a newly accepted IChannel to the IChannelHandler returned for it.
 */
namespace armi4net

{
	public interface IChannelAcceptor
	{
		IChannelHandler accept(IChannel newChannel);
	}
}

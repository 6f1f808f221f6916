/*
 * Bundles a packet, its dispatch context and its decoded dispatch record for DirectDispatch; the
 * two-argument constructor leaves the record null.
 */
namespace armi4net.Implementation
{
    using armi4net.internals;

    internal class DispatchData
	{
		internal IPacket packet;
		internal IDispatchContext ctx;
		internal DispatchInfoHack di;

		internal DispatchData() {}
		internal DispatchData(IPacket _packet, IDispatchContext _ctx)
		{
			packet = _packet;
			ctx = _ctx;
			di = null;
		}
	}
}

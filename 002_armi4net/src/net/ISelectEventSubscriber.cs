/*
 * Socket-backed subscriber of a SelectReactor that reports the events it wants and handles
 * activated ones, both given as ints.
 */
using System.Net.Sockets;

namespace armi4net.net

{
	interface ISelectEventSubscriber
	{
		Socket Socket { get; }
		SelectReactor Reactor { get; set; }
		int InterestingEvents { get; }

		bool doActivatedEvents(int activatedEvents);
	}
}

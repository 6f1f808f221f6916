/*
 * Answers a resolve on a channel in one of four ways: accept with encodings, accept through a
 * proxy URI and options, reject with a code and message, or redirect to another URI.
 */
using System.Collections.Generic;

namespace armi4net

{
	public interface IResolveResult
	{
		void accept(IChannel channel, List<string> vectorEncoding);

		void acceptProxy(IChannel channel, List<string> vectorEncoding, string strURI, string strConnectOptions);

		void reject(IChannel channel, int nErrorCode, string strMessage);

		void rejectRedirect(IChannel channel, string strURI);
	}
}

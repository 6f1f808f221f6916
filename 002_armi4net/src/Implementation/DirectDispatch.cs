/*
 * Runs one decoded packet on the calling thread. dispatch builds a fresh RemoteInvocationContext
 * and uses the record's type byte to choose the action: complete or fail a pending completion
 * handler, or call a hosted skeleton object for notifications and invocations. During a skeleton
 * call the context sits in a thread-static field, where code inside that call can read it through
 * getRemoteInvocationContext. Invocations answer with either the skeleton's response packet or an
 * error packet carrying the same completion handler id. Exceptions from handlers and skeletons are
 * caught and logged here.
 */
namespace armi4net.Implementation
{
    using armi4net.internals;

    internal class DirectDispatch
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private Core m_Core;

		/// <summary>
		/// ThreadStatic gives each dispatcher thread its own slot, so dispatches running on
		/// different threads do not see each other's context.
		/// </summary>
		[System.ThreadStatic]
		private static IRemoteInvocationContext g_tlsRemoteInvocationContext = null;


		internal DirectDispatch( Core theCore )
		{
			m_Core = theCore;
		}

		internal static IRemoteInvocationContext getRemoteInvocationContext()
		{
            return g_tlsRemoteInvocationContext;
		}

		internal static void setRemoteInvocationContext(IRemoteInvocationContext ric)
		{
            g_tlsRemoteInvocationContext = ric;
		}

		internal void dispatch(IPacket packet, IDispatchContext ctx, DispatchInfoHack di)
		{
			// Each packet gets its own context; reset runs before the core, the packet and the
			// dispatch context are filled in.
			RemoteInvocationContext ric = new RemoteInvocationContext();
			ric.reset();
			ric.m_Core = m_Core;
			ric.m_PacketIn = packet;
			ric.m_DispatchContext = ctx;

			switch (di.type)
			{
				case DispatchInfoHack.IdError:
					dispatchError(di.error.completionHandlerId, di.error.errorCode,
						di.error.errorMsg, ric);
					break;
				case DispatchInfoHack.IdResult:
					dispatchResult(di.result.completionHandlerId, ric);
					break;
				case DispatchInfoHack.IdNotify:
					dispatchNotify(di.notify.objectId, di.notify.methodId, ric);
					break;
				case DispatchInfoHack.IdInvoke:
					dispatchInvoke(di.invoke.objectId, di.invoke.methodId,
						di.invoke.completionHandlerId, ric);
					break;
				// A type byte outside the four known ids is logged and the packet is not
				// dispatched.
				default:
					if (logger.IsErrorEnabled)
						logger.Error("discarding packet of unknown type '\\" + (int) di.type + "'");
					break;
			}
		}

		private void dispatchError(int completionHandlerId, int errorCode, string errorMsg,
							RemoteInvocationContext ric)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("Dispatch [ERROR: completionHandlerId=" + completionHandlerId + ", errorCode=" + errorCode + ", errorMsg='" + errorMsg + "']");

			try
			{
				// The pending handler is found by the id from the error record; a missing handler
				// is only logged, not treated as a failure.
				IInternalCompletionHandler ich = ric.m_DispatchContext.
					retrieveCompletionHandler(completionHandlerId);
				if (ich != null)
					ich.raiseException(errorCode, errorMsg);
				else
				{
					if (logger.IsWarnEnabled)
						logger.Warn("unable to retrieve CompletionHandler associated with completionHandlerId=" + completionHandlerId);
				}
			}
			catch (System.Exception e)
			{
				if (logger.IsWarnEnabled)
					logger.Warn("dispatchError: ", e);
			}
		}

		private void dispatchResult(int completionHandlerId, RemoteInvocationContext ric)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("Dispatch [RESULT: completionHandlerId=" + completionHandlerId + "]");

			try
			{
				// The completion handler receives the whole context, including the incoming
				// packet, to read the result from.
				IInternalCompletionHandler ich = ric.m_DispatchContext.retrieveCompletionHandler(completionHandlerId);
				if (ich != null)
					ich.complete(ric);
				else
				{
					if (logger.IsWarnEnabled)
						logger.Warn("unable to retrieve CompletionHandler associated with completionHandlerId=" + completionHandlerId);
				}
			}
			catch(System.Exception e)
			{
				if (logger.IsWarnEnabled)
					logger.Warn("dispatchResult: ", e);
			}
		}

		private void dispatchNotify(int objectId, int methodId, RemoteInvocationContext ric)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("Dispatch [NOTIFY: objectId=" + objectId + ", methodId=" + methodId + "]");

			try
			{
				ISkeletonObject  so = ric.m_Core.getHostedObject(objectId);
				if (so != null)
				{
					// The context is published only around the skeleton call. The incoming packet
					// is destroyed after the try block, whether or not the skeleton threw.
					g_tlsRemoteInvocationContext = ric;
					so.notifyPacket(methodId, ric.m_PacketIn.PacketExtractor);
					g_tlsRemoteInvocationContext = null;
				}
				else
				{
					if (logger.IsWarnEnabled)
						logger.Warn("unable to retrieve skeleton associated with objectId=" + objectId);
				}
			}
			catch(System.Exception e)
			{
				if (logger.IsWarnEnabled)
					logger.Warn("dispatchNotify: ", e);
			}

			ric.m_PacketIn.destroy();
		}

		private void dispatchInvoke(int objectId, int methodId, int completionHandlerId, RemoteInvocationContext ric)
		{			
			if (logger.IsDebugEnabled)
				logger.Debug("Dispatch [INVOKE: objectId=" + objectId + ", methodId=" + methodId + ", completionHandlerId=" + completionHandlerId + "]");

			try
			{
				ISkeletonObject so = ric.m_Core.getHostedObject(objectId);
				if (so != null)
				{
					// The response packet is created before the call so the skeleton can write its
					// results through PacketInserter; it is tied to completionHandlerId so the
					// peer's result dispatch can find its handler.
					ric.m_PacketOut = ric.m_DispatchContext.createResponsePacket(completionHandlerId);

					g_tlsRemoteInvocationContext = ric;
					so.invokePacket(methodId, ric.m_PacketIn.PacketExtractor, ric.m_PacketOut.PacketInserter);
					g_tlsRemoteInvocationContext = null;

					ric.m_DispatchContext.enqueue(ric.m_PacketOut);
					// Clearing m_PacketOut after enqueue hands the packet to the dispatch context,
					// so the destroy below runs only when the response was not sent.
					ric.m_PacketOut = null;
				}
				else
				{
					if (logger.IsWarnEnabled)
						logger.Warn("unable to retrieve skeleton associated with objectId=" + objectId);

					// Error codes sent back are -1 when no skeleton is hosted under objectId, the
					// UserException's own code for user errors, and -2 for any other exception,
					// each with a message.
					ric.m_DispatchContext.sendErrorPacket(completionHandlerId, -1,	"object does not exist");
				}
			}
			catch(UserException ue)
			{
				if (logger.IsWarnEnabled)
					logger.Warn("user exception caught while dispatching: " + ue.ErrorCode + ": " + ue.Message);
				ric.m_DispatchContext.sendErrorPacket(completionHandlerId, ue.ErrorCode, ue.Message);
			}
			catch (System.Exception e)
			{
				if (logger.IsWarnEnabled)
					logger.Warn("exception caught while dispatching: ", e);

				string tmp = "";
				tmp += e.Message;
				ric.m_DispatchContext.sendErrorPacket(completionHandlerId, -2, tmp);
			}

			// Non-null only when an exception came between creating and enqueuing the response.
			// That unsent response is destroyed before the incoming packet.
			if (ric.m_PacketOut != null)
			   	(ric.m_PacketOut).destroy();


			ric.m_PacketIn.destroy();
		}
	}
}

/*
 * Passes remote finish and cancel notifications, with their run number, to the shared state that
 * waiting callers block on.
 */
using rapi4net.RAPI;

namespace Bravoza.core
{
	internal sealed class ProcedureCallBack:ProcedureCallBackSkeleton
	{
		ProcedureShared m_Shared;

		public ProcedureCallBack(ProcedureShared shared)
		{
			m_Shared= shared;
		}

		public override void onProcedureFinished(int requestNr, int result, Status status)
		{
			m_Shared.finished(requestNr, result, status);
		}

		public override void onProcedureCancelled(int requestNr)
		{
			m_Shared.cancelled(requestNr);
		}
	}
}

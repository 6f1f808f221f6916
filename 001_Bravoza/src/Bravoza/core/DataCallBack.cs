/*
 * Receives flush completions for a SharedMultiDim and deactivates itself once deactivation has
 * been requested and the shared object reports its flushes done. deactivateIfFinished deactivates
 * at once when the flush count is 0, otherwise it sets a flag that the next completion returning
 * true, or onTimeOut, acts on. Incoming data is ignored.
 */
using System.Reflection;

using log4net;

namespace Bravoza.core
{
    sealed internal class DataCallBack : rapi4net.RAPI.DataCallBackSkeleton
    {
        static private readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static private readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private SharedMultiDim m_Shared;
        private bool m_DeactivateIfFinished = false;

        public DataCallBack(SharedMultiDim shared)
        {
            m_Shared = shared;
        }

        public override void flushComplete(int requestNr, rapi4net.RAPI.Status status)
        {
            logger.InfoFormat("{0}: flushcomplete(reqnr:{1})", m_Shared.m_Name, requestNr);
            if (m_Shared.flushComplete(requestNr, status) && m_DeactivateIfFinished)
            {
                deactivate();
            }
        }

        internal void deactivateIfFinished()
        {
            if (m_Shared.m_FlushCount == 0)
            {
                deactivate();
            }
            else
            {
                m_DeactivateIfFinished = true;
            }
        }

        /// <summary>
        /// Deactivates only after deactivateIfFinished has set the flag, without checking the flush
        /// count.
        /// </summary>
        internal void onTimeOut()
        {
            if (m_DeactivateIfFinished)
            {
                deactivate();
            }
        }

        public override void onData(int requestNr, int offset, int[] elements, rapi4net.RAPI.Status status)
        {
        }
    }
}

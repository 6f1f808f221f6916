/*
 * Receives data callbacks from the host iterator and forwards the double, int and string blocks,
 * with their request and sequence numbers, to the MultiDimIteratorData shared with the iterator.
 */
using System;
using log4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
    /// <summary>
    /// Callback for multi dimensional iterator.
    /// </summary>
    internal sealed class MultiDimIteratorCallBack : IteratorCallBackSkeleton
    {
        /// <summary>
        /// The same object the iterator reads its blocks from, handed in by createIter.
        /// </summary>
        internal MultiDimIteratorData m_Shared;
        
        internal MultiDimIteratorCallBack(MultiDimIteratorData shared)
        {
            m_Shared = shared;
        }

        private void dtor()
        {
            m_Shared = null;
        }
 
        public override void onDoubleData(int requestNr, int seqNr, int[] tuples, double[] values, Status status)
        {
            m_Shared.ondoubleData(requestNr, seqNr, tuples, values, status);
        }

        public override void onIntData(int requestNr, int seqNr, int[] tuples, int[] values, Status status)
        {
            m_Shared.onintData(requestNr, seqNr, tuples, values, status);
        }

        public override void onBoolData(int requestNr, int seqNr, int[] tuples, bool[] values, Status status)
        {
            // Boolean data has no handler and throws.
            throw new Exception("Not supported yet.");
        }

        public override void onStringData(int requestNr, int seqNr, int[] tuples, string[] values, Status status)
        {
            m_Shared.onstringData(requestNr, seqNr, tuples, values, status);
        }

    }
}

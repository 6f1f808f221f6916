// Stand-in for the modelling engine (not the engine itself): an iterator over the entries of a
// parameter or view, sent to the client in blocks in lexicographic tuple order.
using System;
using System.Collections.Generic;
using rapi4net.RAPI;

namespace EngineStandIn
{
    internal class EngineIterator : IteratorSkeleton
    {
        private readonly EngineData m_Data;
        private readonly IIteratorCallBack m_CallBack;
        private readonly int m_BlockSize;
        private readonly object m_Lock = new object();
        private List<KeyValuePair<int[], Cell>> m_Entries;
        private int m_Position;
        private int m_SeqNr;
        private int m_FirstValid;

        internal EngineIterator(EngineData data, IIteratorCallBack callBack, int blockSize)
        {
            m_Data = data;
            m_CallBack = callBack;
            m_BlockSize = Math.Max(1, blockSize);
            m_Entries = data.entries();
        }

        public override void reset(int firstValidRequestNr, ref int dataVersion, ref Status status)
        {
            lock (m_Lock)
            {
                m_FirstValid = firstValidRequestNr;
                m_Entries = m_Data.entries();
                m_Position = 0;
                m_SeqNr = 0;
                dataVersion = m_Data.Version;
            }
        }

        public override void requestNextBlock(int requestNr)
        {
            lock (m_Lock)
            {
                if (requestNr >= m_FirstValid)
                {
                    sendBlock(requestNr);
                }
            }
        }

        public override void requestSearchBlocks(int firstValidRequestNr, int nrBlocks, int[] tuple)
        {
            lock (m_Lock)
            {
                if (firstValidRequestNr < m_FirstValid)
                {
                    return;
                }
                m_FirstValid = firstValidRequestNr;
                m_Entries = m_Data.entries();
                m_SeqNr = 0;
                m_Position = 0;
                while (m_Position < m_Entries.Count && TupleComparer.Instance.Compare(m_Entries[m_Position].Key, tuple) < 0)
                {
                    ++m_Position;
                }
                // Where the data runs out first, the empty block that ends it is sent as well.
                for (int i = 0; i < nrBlocks; i++)
                {
                    sendBlock(firstValidRequestNr);
                    if (m_Position == m_Entries.Count)
                    {
                        sendBlock(firstValidRequestNr);
                        return;
                    }
                }
            }
        }

        /// <summary>Sends the next block; past the last entry, an empty block.</summary>
        private void sendBlock(int requestNr)
        {
            int count = Math.Min(m_BlockSize, m_Entries.Count - m_Position);
            int dim = m_Data.Dimension;
            int[] tuples = new int[count * dim];
            double[] doubles = new double[count];
            int[] ints = new int[count];
            string[] strings = new string[count];
            for (int k = 0; k < count; k++)
            {
                KeyValuePair<int[], Cell> entry = m_Entries[m_Position++];
                Array.Copy(entry.Key, 0, tuples, k * dim, dim);
                doubles[k] = entry.Value.D;
                ints[k] = entry.Value.I;
                strings[k] = entry.Value.S ?? "";
            }
            int seqNr = m_SeqNr++;
            Status ok = new Status();
            switch (m_Data.ValueType)
            {
                case DataItem.Double:
                    m_CallBack.onDoubleData(requestNr, seqNr, tuples, doubles, ok);
                    break;
                case DataItem.String:
                    m_CallBack.onStringData(requestNr, seqNr, tuples, strings, ok);
                    break;
                default:
                    m_CallBack.onIntData(requestNr, seqNr, tuples, ints, ok);
                    break;
            }
        }

        public override void close()
        {
            deactivate();
        }
    }
}

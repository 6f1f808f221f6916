/*
 * Mocks a remote set as a list of element numbers kept in memory, and answers the set interface
 * calls from that list. A root set is filled from the non-empty labels of the element space with
 * the same name. A subset only keeps the name of its parent. Inserts keep the list sorted and free
 * of duplicates, and both kinds of flush end by calling endFlush with their request number. Set
 * data goes to the callback either directly or as blocks queued on the session's pool of worker
 * threads.
 */
using System;
using System.Collections.Generic;
using RAPI = rapi4net.RAPI;

namespace Bravoza.core.tests
{
    class MockSet : MockBaseData
    {
        /// <summary>
        /// Holds the element numbers in the set. Constructors copy the given array as it is, and
        /// the list is sorted and distinct after every flushInserts.
        /// </summary>
        internal List<int> m_Elements;
        /// <summary>
        /// Holds the parent name that initSetData reports. It is empty for a root set, and
        /// flushInserts treats both null and empty as a root set.
        /// </summary>
        private string m_Parent;

        /// <summary>
        /// The list constructor copies the array, so later changes to the caller's array do not
        /// reach the set.
        /// </summary>
        internal MockSet(MockSession ses, string name, string parent, int[] elements, bool readOnly, Session.RemoteDataType type)
            : base(ses, name, type, 0, readOnly)
        {
            m_Parent = parent;
            m_Elements = new List<int>(elements);

        }

        internal MockSet(MockSession ses, string name, string parent, bool readOnly, Session.RemoteDataType type)
            : base(ses, name, type, 0, readOnly)
        {
            m_Parent = parent;
            m_Elements = new List<int>();
        }

        /// <summary>
        /// Same as the full constructor, with the type fixed to rtSubSet.
        /// </summary>
        internal MockSet(MockSession ses, string name, string parent, int[] elements, bool readOnly)
            : this(ses, name, parent, elements, readOnly, Session.RemoteDataType.rtSubSet)
        {

        }

        /// <summary>
        /// The elements are the indexes of the non-empty labels. For example, labels "a", "", "c"
        /// give elements 0 and 2. If no element space with this name exists, the set stays empty.
        /// </summary>
        internal MockSet(MockSession ses, string name, bool readOnly)
            : base(ses, name, Session.RemoteDataType.rtRootSet, 0, readOnly)
        {
            m_Parent = "";
            m_Elements = new List<int>();

            MockElementSpace mes = ses.getMockElementspace(name);
            if (mes != null)
            {
                for (int i = 0; i < mes.m_Labels.Count; i++)
                {
                    if (mes.m_Labels[i].Length > 0)
                    {
                        m_Elements.Add(i);
                    }
                }
            }
        }

        #region RAPI.ISet Members

        public override RAPI.SetDataInfo initSetData(RAPI.IDataCallBack idCallBack, ref RAPI.Status status)
        {
            // The callback is stored here, and getSetData and sendSetData later call it.
            setCallBack(idCallBack);
            m_ErrorSetter.copyStatus(status);

            return new RAPI.SetDataInfo()
            {
                ParentSet = m_Parent,
                ReadOnly = m_Readonly
            };
        }

        public override int getCardinality(ref RAPI.Status status)
        {
            m_ErrorSetter.copyStatus(status);

            return m_Elements.Count;
        }

        public override void empty(ref RAPI.Status status)
        {
            m_ErrorSetter.copyStatus(status);
            m_Elements.Clear();

            // Reports the change under the set's name after the list has been cleared.
            m_MockSes.setChanged(m_Name);
        }

        /// <summary>
        /// Runs on a pool worker as the WaitCallback queued by getSetData, so state is always a
        /// MockDataThreadOnData. It calls getrun before the callback fires.
        /// </summary>
        public void sendSetData(Object state)
        {
            getrun();
            MockDataThreadOnData o = (MockDataThreadOnData) state;
            m_CallBack.onData(o.m_requestNr, o.m_offset, o.m_Elements.ToArray(), o.m_Status);
        }

        /// <summary>
        /// With a run state set, the elements go out in blocks of up to 8, each with its offset.
        /// For 20 elements that makes three tasks at offsets 0, 8 and 16 with 8, 8 and 4 elements.
        /// The pool picks tasks at random, so blocks can arrive in any order. An empty set queues
        /// one task with no elements at offset 0. Without a run state, one synchronous call delivers
        /// everything at offset 0.
        /// </summary>
        public override void getSetData(int requestNr)
        {
            if (m_State != null)
            {
                long perCallback = 8;
              long total = m_Elements.Count;
              if (total == 0)
              {
                  // An empty set still gets one callback, so the requester is answered even with
                  // no data.
                  m_MockSes.m_Pool.addTask(new System.Threading.WaitCallback(this.sendSetData), new MockDataThreadOnData(m_ErrorSetter.getStatus(), requestNr, 0));
              }
              // The counter i moves forward only inside the inner loop, and each new block takes
              // the current i as its offset before it is filled.
              for (int i = 0; i < total; )
                {
                    MockDataThreadOnData o = new MockDataThreadOnData(m_ErrorSetter.getStatus(), requestNr, i);

                    for (int j = 0; j < perCallback && i < total; j++)
                    {
                        o.m_Elements.Add(m_Elements[i++]);
                    }
                    m_MockSes.m_Pool.addTask(new System.Threading.WaitCallback(this.sendSetData), o);
                }
            }
            else
            {
                m_CallBack.onData(requestNr, 0, m_Elements.ToArray(), m_ErrorSetter.getStatus());
            }
        }

        public override void flushInserts(int requestNr, int[] elements, bool clearFirst)
        {
            checkNoTempElNr(elements); 

            if (clearFirst)
            {
              // For a root set, this blanks the first m_Elements.Count labels of the element space
              // by position, one label for each element held before the clear.
              if (m_Parent == null || m_Parent == "")
              {
                MockElementSpace mes = m_MockSes.getMockElementspace(m_Name);
                for (int i = 0; mes != null && i < m_Elements.Count; i++)
                {
                  mes.m_Labels[i] = ""; // no check for arbitrary stuff in the set
                }
              }
                m_Elements.Clear();
            }

            // The Contains check skips numbers already present, and the Sort restores ascending
            // order. For example, [3, 7] plus an insert of [5, 3] gives [3, 5, 7].
            foreach (int x in elements)
            {
                if(!m_Elements.Contains(x))
                {
                    m_Elements.Add(x);   
                }
            }
            m_Elements.Sort();

            endFlush(requestNr);
        }

        public override void flushDeletes(int requestNr, int[] elements)
        {
            checkNoTempElNr(elements); 
            // Each call removes the first match of a number. Numbers not in the set are ignored,
            // and order is kept, so no sort is needed.
            foreach (int e in elements)
            {
                m_Elements.Remove(e);
            }

            endFlush(requestNr);
        }

        public override int getDataVersion()
        {
            return this.m_DataVersion;
        }

        #endregion
    }
}

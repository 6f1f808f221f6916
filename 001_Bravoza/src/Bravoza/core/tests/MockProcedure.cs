using System;
using System.Collections.Generic;

namespace Bravoza.core.tests
{
    using rapi4net.RAPI;
    /// <summary>
    /// For unittesting, thread is separated from process object, this object simply returns
    /// arg list which must have been set priorly. It is stil up to the test
    /// the to assure the argument list contains the right type of argument. It should match
    /// the expected argument list for the procedure-under-test (PUT)
    /// </summary>
    sealed class MockProcedure : ProcedureSkeleton 
    {
        private MockSession m_MockSes;
        internal int m_Result;
        internal int m_Delay;
        private IProcedureCallBack m_CallBack;
        internal bool m_Stopped;

        internal MockProcedureObject m_Thread;
        private bool m_respondOnCancel;
        internal MockError m_ErrorSetter = new MockError();
        internal List<MockBaseData> m_Args = new List<MockBaseData>();

        internal RunThreadState m_State = new RunThreadState("MockProcedure");

        /// <summary>
        /// The delay and result are handed to the worker task, which finishes the request on the
        /// session pool.
        /// </summary>
        public MockProcedure(MockSession mockSes, int delay, bool respondOnCancel = true)
        {
            m_MockSes = mockSes;
            m_Delay = delay;
            m_respondOnCancel = respondOnCancel;
        }


        internal void addArg(MockBaseData arg)
        {
            m_Args.Add(arg);
        }

        public override int initProcedure(IProcedureCallBack idCallBack,ref Status status)
        {
            m_CallBack = idCallBack;

            m_ErrorSetter.copyStatus(status);
            return m_Args.Count;
        }

        public override void run(int requestNr,String[] arguments)
        {
            // Status is taken at run time, so errors must be set on m_ErrorSetter before run is
            // called to reach the callback.
            m_Thread = new MockProcedureObject(m_State, m_CallBack, m_ErrorSetter.getStatus(), m_Result, m_Delay,requestNr);
            m_MockSes.m_Pool.addTask(m_Thread.doFinish,m_Thread);
        }

        public override void cancelRun()
        {
            m_Stopped = true;
            // Requires run to have been called first, since m_Thread is only created there.
            m_Thread.cancel();
        }

        public override void close()
        {
            m_ErrorSetter.m_Closed = true;
        }

        /// <summary>
        /// Arguments must have been added with addArg in the order the procedure under test
        /// expects.
        /// </summary>
        public override IData getArgument(int index, ref int type, ref string name, ref Status status)
        {
            MockBaseData argsM_BaseData = m_Args[index];
            type = (int)argsM_BaseData.m_Type;
            name = argsM_BaseData.m_Name;
            m_ErrorSetter.copyStatus(status);

            // Handing out an argument reopens it, even after an earlier close.
            argsM_BaseData.m_ErrorSetter.m_Closed = false;
            return argsM_BaseData;
        }

        internal bool procedureWasStopped()
        {
            return m_Stopped;
        }
    }
}

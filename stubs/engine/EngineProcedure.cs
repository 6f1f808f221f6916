// Stand-in for the modelling engine (not the engine itself): a procedure declared in the project
// file. A run computes nothing: it reports the declared message to the session, and after the
// declared delay it answers with the declared result, unless it is cancelled first.
using System.Threading;
using rapi4net.RAPI;

namespace EngineStandIn
{
    internal class EngineProcedure : ProcedureSkeleton
    {
        private readonly EngineSession m_Session;
        private readonly ProcedureItem m_Procedure;
        private IProcedureCallBack m_CallBack;
        private readonly object m_Lock = new object();
        private bool m_Cancelled;

        internal EngineProcedure(EngineSession session, ProcedureItem procedure)
        {
            m_Session = session;
            m_Procedure = procedure;
        }

        public override int initProcedure(IProcedureCallBack idCallBack, ref Status status)
        {
            m_CallBack = idCallBack;
            return m_Procedure.Arguments.Length;
        }

        public override IData getArgument(int index, ref int type, ref string name, ref Status status)
        {
            Item argument = m_Procedure.Arguments[index];
            type = argument.TypeCode;
            name = argument.Name;
            return m_Session.getData(ref name, ref type, ref status);
        }

        public override void run(int requestNr, string[] arguments)
        {
            lock (m_Lock)
            {
                m_Cancelled = false;
            }
            Thread runner = new Thread(() => finish(requestNr));
            runner.IsBackground = true;
            runner.Start();
        }

        private void finish(int requestNr)
        {
            if (m_Procedure.Message != null)
            {
                m_Session.report(m_Procedure.Message);
            }
            bool cancelled;
            lock (m_Lock)
            {
                if (!m_Cancelled && m_Procedure.DelayMs > 0)
                {
                    Monitor.Wait(m_Lock, m_Procedure.DelayMs);
                }
                cancelled = m_Cancelled;
            }
            if (cancelled)
            {
                m_CallBack.onProcedureCancelled(requestNr);
            }
            else
            {
                m_CallBack.onProcedureFinished(requestNr, m_Procedure.Result, new Status());
            }
        }

        public override void cancelRun()
        {
            lock (m_Lock)
            {
                m_Cancelled = true;
                Monitor.PulseAll(m_Lock);
            }
        }

        public override void close()
        {
            m_Session.release(this);
        }
    }
}

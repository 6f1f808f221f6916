// Stand-in for the modelling engine (not the engine itself): the labels of a root set, sent to
// the client, and new labels given their element numbers.
using rapi4net.RAPI;

namespace EngineStandIn
{
    internal class EngineElementSpace : ElementSpaceSkeleton
    {
        private readonly EngineSession m_Session;
        private readonly ElementSpace m_Space;
        private readonly IElementSpaceCallBack m_CallBack;

        internal EngineElementSpace(EngineSession session, ElementSpace space, IElementSpaceCallBack callBack)
        {
            m_Session = session;
            m_Space = space;
            m_CallBack = callBack;
        }

        public override void getLabels(int requestNr)
        {
            string[] labels;
            lock (m_Session.m_Model.Lock)
            {
                labels = m_Space.Labels.ToArray();
            }
            m_CallBack.onElementNames(requestNr, labels.Length, 0, labels, new Status());
        }

        public override void sendNewLabels(int requestNr, string[] labels)
        {
            int[] nrs = new int[labels.Length];
            lock (m_Session.m_Model.Lock)
            {
                for (int i = 0; i < labels.Length; i++)
                {
                    nrs[i] = m_Space.obtain(labels[i]);
                }
            }
            m_CallBack.newElementNumbers(requestNr, nrs, new Status());
        }
    }
}

/*
 * Walks the integer root set by element number alone. m_CurrentElement holds the position, where 1
 * means before the first element and END_ELEM means past the end. next, lowerBound and
 * lowerBoundLabel move the position and set m_ItStat, while element and getElement put the current
 * number into an element. String-label lookups are rejected because the labels of this set are
 * integers.
 */
using System.Reflection;
using log4net;
using rapi4net.RAPI;

namespace Bravoza.core {
    internal sealed class IntegerRootSetIterator : BaseSetIterator {
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static readonly ILog tracer = LogManager.GetLogger("tracer." + MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Starts at 1, one below FIRST_ELEM, so the first next() lands on element 2.
        /// </summary>
        private int m_CurrentElement = 1;

        internal IntegerRootSetIterator(IntegerRootSet parent)
            : base(parent, new ErrorHandler(parent.Session, "integers")) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("ctor");
            }
            // One IntElement and one ConstElement around it are created here, and the element
            // property returns that same wrapper on every call.
            m_Element = new IntElement(parent, true);
            m_ElementWrapper = new ConstElement(m_Parent.Session, m_Element);
        }

        public override void reset() {
            if (logger.IsDebugEnabled) {
                logger.Debug("Integers: reset()");
            }
            // setRunning is called before the position is rewound to the before-first value.
            setRunning();
            m_CurrentElement = 1;
        }

        public override bool next() {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("Integers: next()");
            }
            try {
                // Calling next once the iterator is at its end is reported as AM_InvalidUse.
                if (m_ItStat == IteratorStatus.AtEnd) {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Iterator already at end!");
                }
                m_CurrentElement++;
                // For example, from 2147483641 the increment reaches END_ELEM 2147483642, so the
                // iterator becomes AtEnd and returns false.
                if (m_CurrentElement >= IntegerElementSpace.END_ELEM) {
                    m_ItStat = IteratorStatus.AtEnd;
                    return false;
                } else {
                    return true;
                }
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
                return false;
            }
        }

        public override bool lowerBound(IElement pos) {
            // The element number is taken as it is; only the upper limit decides between Running
            // and AtEnd.
            m_CurrentElement = ((BaseElement)pos).ElementNr;
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("Integers: lowerBound({0})", m_CurrentElement.ToString());
            }
            bool result = (m_CurrentElement < IntegerElementSpace.END_ELEM);
            if (!result) {
                m_ItStat = IteratorStatus.AtEnd;
                return result;
            } else {
                m_ItStat = IteratorStatus.Running;
                return result;
            }
        }

        public override void getElement(IElement pos) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("Integers: getElement()");
            }
            try {
                if (m_CurrentElement < IntegerElementSpace.FIRST_ELEM || m_CurrentElement >= IntegerElementSpace.END_ELEM) {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "Not currently on a position.");
                }
                ((BaseElement)pos).ElementNr = m_CurrentElement;
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        public override IElement element {
            get {
                if (tracer.IsDebugEnabled) {
                    tracer.Debug("Integers: element()");
                }
                try {
                    if (m_CurrentElement < IntegerElementSpace.FIRST_ELEM || m_CurrentElement >= IntegerElementSpace.END_ELEM) {
                        m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "Not currently on a position.");
                        return m_ElementWrapper;
                    }
                    m_Element.ElementNr = m_CurrentElement;
                    return m_ElementWrapper;
                } catch (InternalException e) {
                    m_ErrorHandler.handleException(e);
                    return null;
                }
            }
        }

        public override bool lowerBoundLabel(string label) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("Integers: lowerBoundLabel({0})", label);
            }
            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Label type is integer.");
            return false;
        }

        public override bool lowerBoundLabel(int pos) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("Integers: lowerBoundLabel({0})", pos);
            }
            // For example, label 5 gives 1073741827, and a label below FIRST_INT such as
            // -2000000000 gives a number under 2, which is clamped to the first element and
            // returns true. END_INT 1073741820 gives END_ELEM, which sets AtEnd and returns false.
            m_CurrentElement = pos + IntegerElementSpace.IE_OFFSET;
            if (m_CurrentElement < IntegerElementSpace.FIRST_ELEM) {
                m_CurrentElement = IntegerElementSpace.FIRST_ELEM;
                m_ItStat = IteratorStatus.Running;
                return true;
            } else {
                bool result = (m_CurrentElement < IntegerElementSpace.END_ELEM);
                if (!result) {
                    m_ItStat = IteratorStatus.AtEnd;
                } else {
                    m_ItStat = IteratorStatus.Running;
                }
                return result;
            }
        }

        public override string ToString() {
            if (m_ItStat == IteratorStatus.AtEnd) {
                return "Integers(at end)";
            }
            if (m_ItStat == IteratorStatus.OutofDate) {
                return "Integers(out of date)";
            }
            // 1 is the position set by reset, and FIRST_ORD happens to have the same value.
            if (m_CurrentElement == IntegerElementSpace.FIRST_ORD) {
                return "Integers(before first)";
            }
            return "Integers@" + element.ToString();
        }

        public override int cyclicNextElNr() {
            // Returns 0 whatever the current position is.
            return 0;
        }
    }
}

/*
 * Represents one element of an integer set, stored as the element number label +
 * IntegerElementSpace.IE_OFFSET and read back by subtracting that offset. String-label members are
 * rejected through m_ErrorHandler. Integer setters come in three forms: one that reports an error
 * when the value is outside the set, one that returns a bool, and one that skips the membership
 * check. Each one clears m_Ordinal. Public members catch InternalException, pass it to
 * handleException and return a fallback such as null, 0 or false.
 */
using System.Reflection;

namespace Bravoza.core
{
    /// <summary>
    /// Element implementation for int set elements.
    /// </summary>
    internal sealed class IntElement : Element
    {
        private static readonly log4net.ILog tracer = log4net.LogManager.GetLogger(string.Concat("trace.", MethodBase.GetCurrentMethod().DeclaringType));

        /// <summary>
        /// Create a new <see cref="Element"/> with the given set.
        /// </summary>
        /// <param name="set">The set for the element</param>
        /// <param name="inTuple">true if element is part of a tuple</param>
        internal IntElement(BaseSet set, bool inTuple) : base(set, inTuple)
        { }

        /// <summary>
        /// Create a new <see cref="Element"/> with the given index and set.
        /// </summary>
        /// <param name="set">The set for the element; must be an int set.</param>
        internal IntElement(BaseSet set) : base(set)
        { }

        public override string ToString()
        {
            try
            {
                // Any exception while reading the label is turned into its message, so ToString
                // returns text instead of throwing.
                return IntLabel.ToString();
            }
            catch (System.Exception also)
            {
                return also.Message;
            }
        }

        public override IElement clone()
        {
            tracer.DebugFormat("clone()");

            try
            {
                if (!validNumber())
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Invalid element.");
                }
                // The copy shares m_Set and takes the same element number, so it names the same
                // integer.
                return new IntElement(m_Set) { ElementNr = m_ElementNr };
            }
            catch (InternalException also)
            {
                m_ErrorHandler.handleException(also);
                return null;
            }
        }

        public override string Label
        {
            get
            {
                // Integer sets have no string labels, so this getter always reports an error and
                // returns null.
                m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Set is a subset of Integers.");
                return null;
            }
            set
            {
                m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, string.Format("Setting '{0}': The set is a subset of integers.", value));
            }
        }

        public override int IntLabel
        {
            get
            {
                tracer.Debug("getIntLabel()");

                try
                {
                    if (!validNumber())
                    {
                        m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Element is not initialized.");
                    }
                    // The label is recovered from the offset element number. For example, label 5
                    // is stored as 5 + IE_OFFSET and is read back as 5.
                    return m_ElementNr - IntegerElementSpace.IE_OFFSET;
                }
                catch (InternalException also)
                {
                    m_ErrorHandler.handleException(also);
                    // 0 is a fallback after the handled exception, so it cannot be told apart from
                    // a real label of 0.
                    return 0;
                }
            }

            set
            {
                try
                {
                    internalSetLabel(value);
                }
                catch (InternalException also)
                {
                    m_ErrorHandler.handleException(also);
                }
            }
        }

        internal override void internalSetLabel(string label)
        {
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, string.Format("Setting '{0}': The set is a subset of integers.", label));
        }

        internal override void internalSetLabel(int label)
        {
            // The ordinal is cleared because it no longer matches the new number. The number is
            // assigned before the membership test, so it keeps the new value even when the error
            // is reported.
            m_ElementNr = label + IntegerElementSpace.IE_OFFSET;
            m_Ordinal = Element.OrdinalUndefined;
            if (!m_Set.inSet(m_ElementNr))
            {
                m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "The element '" + label.ToString() + "' is not in the set.");
            }
        }

        public override bool check_setIntLabel(int label)
        {
            tracer.DebugFormat("check_setIntLabel({0})", label);

            try
            {
                // Works like internalSetLabel(int), but it reports membership through the return
                // value instead of an error.
                m_ElementNr = label + IntegerElementSpace.IE_OFFSET;
                m_Ordinal = Element.OrdinalUndefined;
                return m_Set.inSet(m_ElementNr);
            }
            catch (InternalException also)
            {
                m_ErrorHandler.handleException(also);
                return false;
            }
        }

        public override bool check_setLabel(string s)
        {
            // String labels never fit an integer set, so this always returns false.
            return false;
        }

        public override void nocheck_setLabel(string s)
        {
            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, string.Format("Setting '{0}': The set is a subset of integers.", s));
        }

        public override void nocheck_setIntLabel(int label)
        {
            tracer.DebugFormat("nocheck_setIntLabel({0})", label);

            // No membership check is made, so the caller must ensure the label is in m_Set.
            m_ElementNr = label + IntegerElementSpace.IE_OFFSET;
            m_Ordinal = Element.OrdinalUndefined;
        }

        internal override void internalAddLabel(string s)
        {
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, string.Format("Adding '{0}': The set is a subset of integers.", s));
        }

        internal override void internalAddLabel(int label)
        {
            m_Ordinal = Element.OrdinalUndefined;
            // The element number comes from the set's own internalAddLabel instead of the offset
            // formula, so the label is added to the set and not just looked up.
            m_ElementNr = m_Set.internalAddLabel(label);
        }
    }
}

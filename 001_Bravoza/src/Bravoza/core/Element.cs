/*
 * Represents a handle to one element of a set, identified by the element number m_ElementNr, with
 * a cached ordinal that is worked out only when asked for. Every change of element number resets
 * m_Ordinal to OrdinalUndefined, and the Ordinal getter then recomputes it from the set. Public
 * members wrap internal helpers in try/catch and pass any InternalException to m_ErrorHandler.
 * Integer-label operations always report an error, because this class treats its set as not a
 * subset of Integers. The constructor registers the element with the set's session unless it lives
 * inside a tuple, and close acts only on registered elements.
 */
using System.Reflection;

using log4net;

namespace Bravoza.core
{
    /// <summary>
    /// Element class.
    /// </summary>
    internal class Element : BaseElement
    {
        /// <summary>
        /// Sentinel meaning the ordinal has not been computed yet. It is also what the Ordinal
        /// getter returns when handling an error.
        /// </summary>
        internal static int OrdinalUndefined = -1;
        internal BaseSet m_Set;
        protected ErrorHandler m_ErrorHandler;
        protected int m_Ordinal;
        /// <summary>
        /// True only for elements not created inside a tuple. It decides both registration with the
        /// session and whether close does anything.
        /// </summary>
        private bool m_Register;

        private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

        internal Element(BaseSet set, bool inTuple) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("set {0}: ctor element()", set.m_Name);

            m_Set = set;
            m_Ordinal = OrdinalUndefined;
            // Each element increases the set's reference count on creation.
            set.increaseRefCnt();
            m_ErrorHandler = new ErrorHandler(m_Set.Session, m_Set.m_Name);

            m_Register = !inTuple;
            if (m_Register)
                set.Session.registerElement(this);
        }

        internal Element(BaseSet set)
            : this(set, false) {
        }

        /// <summary>
        /// Any exception from Label is turned into its message, so ToString itself does not throw.
        /// </summary>
        public override string ToString() {
            try {
                return "'" + Label + "'";
            } catch (System.Exception e) {
                return e.Message;
            }
        }

        /// <summary>destructor</summary>
        internal void dtor() {
            m_Set = null;
            m_ErrorHandler = null;
        }

        public override void copy(IElement source) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("copy()");

            try {
                assignOtherElement(source);
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        public override IElement clone() {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("clone()");

            try {
                // Refuses to copy an element without a valid number. The copy is a new, registered
                // element on the same set that takes only the element number, so its ordinal is
                // recomputed on demand.
                if (!validNumber()) {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Invalid element.");
                }
                return new Element(m_Set) {ElementNr = m_ElementNr};

            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
               return null;
            }
        }

        internal override BaseSet getSet() {
            return m_Set;
        }

        public override void setEmpty() {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("setNilElement()");
            // Element number 0 means empty, which is exactly what isEmpty tests.
            m_ElementNr = 0;
            m_Ordinal = OrdinalUndefined;
        }

        public override bool isEmpty() {
            return m_ElementNr == 0;
        }

        public override bool check_setLabel(string label) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("check_setLabel({0})", label);

            // Looks the label up in the element space of the root set. It returns false both when
            // the label is unknown and when it exists but is not in this set. In the second case
            // m_ElementNr still keeps the number that was found.
            m_Ordinal = OrdinalUndefined;
            try {
                m_ElementNr = m_Set.getElementSpace().getElement(label);

                if (m_ElementNr == ElementNotPresent) {
                    return false;
                }
                return isElementInSet();
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
                return false;
            }
        }

        public override bool check_setIntLabel(int label) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("check_setIntLabel({0})", label);
            // Always fails quietly with false and reports no error.
            return false;
        }

        public override bool check_setOrdinal(int ord) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("check_setOrdinal({0})", ord);

            // The ordinal is stored before the lookup, so it stays set even when no element exists
            // at that position. No membership test is needed because the number comes from the
            // set's own ordering.
            m_Ordinal = ord;

            try {
                m_ElementNr = m_Set.ordToElNr(ord);

                if (m_ElementNr == ElementNotPresent) {
                    return false;
                }
                return true;

            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
                return false;
            }
        }

        public override void nocheck_setLabel(string label) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("nocheck_setLabel({0})", label);

            m_Ordinal = OrdinalUndefined;
            try {
                // Reports only a label missing from the root set. Unlike internalSetLabel, it does
                // not check membership in this set.
                m_ElementNr = m_Set.getElementSpace().getElement(label);

                if (m_ElementNr == ElementNotPresent) {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "The label '" + label + "' does not exist in the root set.");
                }
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        public override void nocheck_setIntLabel(int label) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("nocheck_setIntLabel({0})", label);

            // Called outside any try block, so error handling goes straight to directError rather
            // than through localError and handleException.
            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, string.Format("Setting {0}: Set is no subset of Integers.", label));
        }

        public override void add(string label) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("addLabel({0})", label);

            try {
                internalAddLabel(label);
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        public override void add(int label) {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("addLabel({0})", label);

            try {
                internalAddLabel(label);
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        public override void close() {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("set {0}: element close()", m_Set.m_Name);

            try {
                // The session is read before internalClose runs, and it is then asked to close
                // this element.
                if (m_Register) {
                    Session session = m_Set.Session;
                    m_Set.internalClose();
                    session.closeElement(this);
                }
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        internal virtual void internalSetLabel(string label) {
            m_Ordinal = OrdinalUndefined;
            // Checks two things in order: the label must exist in the root set, and then the
            // element must belong to this set.
            m_ElementNr = m_Set.getElementSpace().getElement(label);

            if (m_ElementNr == ElementNotPresent) {
                m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "The label '" + label + "' does not exist in the root set.");
            } else if (!m_Set.inSet(m_ElementNr)) {
                m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "The element '" + label + "' is not in the set");
            }
        }

        internal virtual void internalSetLabel(int label) {
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, string.Format("Setting {0}: Set is no subset of Integers.", label));
        }

        protected bool isElementInSet() {
            return m_Set.inSet(m_ElementNr);
        }

        internal virtual void internalAddLabel(string label) {
            m_Ordinal = OrdinalUndefined;
            // The set adds the label and returns the element number it now has.
            m_ElementNr = m_Set.internalAddLabel(label);
        }

        internal virtual void internalAddLabel(int label) {
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, string.Format("Adding {0}: Set is no subset of Integers.", label));
        }

        internal void assignLabel(string label) {
            // A null or empty label empties the element instead of looking it up.
            if (label != null && !"".Equals(label)) {
                internalSetLabel(label);
            } else {
                setEmpty();
            }
        }

        internal void assignOtherElement(IElement source) {

            // Compatibility is checked before the cast to BaseElement and before the validity
            // test.
            if (!m_Set.elementCompatible(source)) {
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "The elements are not compatible");
            }

            BaseElement src = (BaseElement)source;
            if (!src.validNumber()) {
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Invalid element.");
            }

            // The cached ordinal is kept when the number is unchanged.
            if (m_ElementNr != src.ElementNr) {
                m_ElementNr = src.ElementNr;
                m_Ordinal = OrdinalUndefined;
            }
        }

        internal void renumber(int[] temporaryToNewElNrs) {
            // Non-negative numbers are permanent and become DeadElement if their root-set entry
            // was deleted. Negative valid numbers are temporary indices: for example, -3 is
            // replaced by temporaryToNewElNrs[3].
            if (m_ElementNr >= 0) {
                if (m_Set.getElementSpace().rootSetDeleted(m_ElementNr)) {
                    m_ElementNr = DeadElement;
                    m_Ordinal = OrdinalUndefined;
                }
            } else if (validNumber()) {
                m_ElementNr = temporaryToNewElNrs[-m_ElementNr];
                m_Ordinal = OrdinalUndefined;
            }
        }

        internal override void reset() {
            // Unlike setEmpty, this marks the element as uninitialized rather than empty.
            m_ElementNr = UninitializedElement;
            m_Ordinal = OrdinalUndefined;
        }

        internal override int ElementNr {
            get {
                return m_ElementNr;
            }
            set {
                if (value != m_ElementNr) {
                    m_ElementNr = value;
                    m_Ordinal = OrdinalUndefined;
                }
            }
        }

        public override bool Readonly {
            get {
                return false;
            }
        }

        public override string Label {
            get {
                if (tracer.IsDebugEnabled) tracer.Debug("getLabel()");

                try {
                    if (!validNumber()) {
                        m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Element is not assigned.");
                    }

                    return m_Set.getElementSpace().getLabel(m_ElementNr);

                } catch (InternalException e) {
                    m_ErrorHandler.handleException(e);
                    return null;
                }
            }
            set {
                if (tracer.IsDebugEnabled) tracer.DebugFormat("setLabel({0})", value);

                try {
                    // The empty string empties the element, and any other label must exist in this
                    // set.
                    if (value.Equals("")) {
                        this.setEmpty();
                    } else {
                        this.internalSetLabel(value);
                    }
                } catch (InternalException e) {
                    m_ErrorHandler.handleException(e);
                }
            }
        }

        public override int IntLabel {
            get {
                if (tracer.IsDebugEnabled) tracer.Debug("getIntLabel()");

                // Reading an integer label is always an error for this class. The 0 is returned
                // only if directError does not throw.
                m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Set is no subset of Integers.");
                return 0;
            }
            set {
                if (tracer.IsDebugEnabled) tracer.DebugFormat("setIntLabel({0})", value);

                try {
                    this.internalSetLabel(value);
                } catch (InternalException e) {
                    m_ErrorHandler.handleException(e);
                }
            }
        }

        public override int Ordinal {
            get {
                if (tracer.IsDebugEnabled) tracer.Debug("getOrdinal()");
                try {
                    if (!validNumber()) {
                        m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Element is not assigned.");
                    }

                    // elnrToOrd takes no argument and reads the element number from the static
                    // ElementSpace.StackElnr. That field must therefore be assigned immediately
                    // before the call.
                    if (m_Ordinal == OrdinalUndefined) {
                        ElementSpace.StackElnr = m_ElementNr;
                        m_Ordinal = m_Set.elnrToOrd();
                    }

                    return m_Ordinal;

                } catch (InternalException e) {
                    m_ErrorHandler.handleException(e);
                    return OrdinalUndefined;
                }
            }
            set {
                if (tracer.IsDebugEnabled) tracer.DebugFormat("setOrdinal({0})", value);

                // If no element exists at the ordinal, positive values mean the set is too small
                // and others are invalid. For example, with 3 elements, 5 gives "Set contains less
                // than 5 elements." and 0 gives "Ordinals must be positive."
                m_Ordinal = value;

                try {
                    m_ElementNr = m_Set.ordToElNr(value);

                    if (m_ElementNr == ElementNotPresent) {
                        if (value > 0) {
                            m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "Set contains less than " + value.ToString() + " elements.");
                        } else {
                            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Ordinals must be positive.");
                        }
                    }
                } catch (InternalException e) {
                    m_ErrorHandler.handleException(e);
                }
            }
        }
    }
}

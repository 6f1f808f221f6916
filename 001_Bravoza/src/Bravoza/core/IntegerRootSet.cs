/*
 * Read-only root set covering the whole integer element space, where each element stands for an
 * integer label. Membership and ordinal conversions are plain arithmetic on element numbers using
 * IntegerElementSpace's offsets, so no labels are loaded or stored. The public add, remove, empty
 * and label-setting methods report AM_InvalidUse through readOnlyError instead of changing
 * anything. Iteration is delegated to IntegerRootSetIterator instances, which are registered in
 * m_Iterators.
 */
using System;
using System.Reflection;
using log4net;
using rapi4net.RAPI;

namespace Bravoza.core {
    /// <summary>
    /// A root-set for the integer elementspace, with an integer for an label.
    /// </summary>
    internal class IntegerRootSet : BaseSet {
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="es"></param>
        public IntegerRootSet(Session session, IntegerElementSpace es)
            : base(null, session, "Integers") {
            // The set binds to its element space, sets m_ReadOnly and names itself as its own
            // read-only domain.
            m_ElementSpace = es;
            m_ReadOnly = true;
            m_ReadOnlyDomain = this;
        }
        /// <see cref="BaseSet.init"/>
        internal override void init() {
            // There is nothing to load, so init only traces.
            if (tracer.IsDebugEnabled) {
                tracer.Debug("init");
            }
        }
        /// <see cref="BaseSet.internalCreateIterator"/>
        internal override BaseSetIterator internalCreateIterator() {
            if (logger.IsInfoEnabled) {
                logger.Info("Integers: createIterator()");
            }
            // Each new iterator is added to m_Iterators so the base set can keep track of it.
            IntegerRootSetIterator result = new IntegerRootSetIterator(this);
            m_Iterators.Add(result);
            return result;
        }
        /// <see cref="ISet.Cardinality"/>
        public override int Cardinality {
            get {
                if (tracer.IsDebugEnabled) {
                    tracer.Debug("getCardinality");
                }
                // Fixed count taken from IntegerElementSpace, 2147483640, which equals END_ELEM
                // minus FIRST_ELEM.
                return IntegerElementSpace.CARD;
            }
        }
        /// <see cref="BaseSet.inSet"/>
        internal override bool inSet(int elnr) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("inSet");
            }
            // Membership is only the element-number range check: numbers from 2 up to 2147483641
            // are in the set.
            return m_ElementSpace.validElNr(elnr);
        }
        /// <see cref="ISet.createElement"/>
        public override IElement createElement() {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("createElement");
            }
            return new IntElement(this, false);
        }
        void readOnlyError() {
            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "The integer root set is readonly.");
        }
        void addRealElement() {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addRealElement");
            }
            readOnlyError();
        }
        void addTempElement() {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addTempElement");
            }
            readOnlyError();
        }
        void addNewElement() {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addNewElement");
            }
            readOnlyError();
        }
        /// <summary>
        /// Only traces; unlike the other add methods it raises no read-only error.
        /// </summary>
        internal override void addRealChildElement() {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addRealChildElement");
            }
        }
        void addTempChildElement(int elem) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addTempChildElement");
            }
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "The integer root set is readonly.");
        }
        void addNewChildElement(int elem) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addNewChildElement");
            }
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "The integer root set is readonly.");
        }
        /// <see cref="ISet.contains"/>
        public override bool contains(int label) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("findLabel");
            }
            try {
                // Labels become element numbers by adding IE_OFFSET: label 0 gives 1073741822, a
                // member; FIRST_INT -1073741820 gives 2, the first element; END_INT 1073741820
                // gives END_ELEM and is not a member. An InternalException from the check becomes
                // false.
                return inSet(label + IntegerElementSpace.IE_OFFSET);
            } catch (InternalException) {
                return false;
            }
        }
        /// <see cref="BaseSet.ordToElNr"/>
        internal override int ordToElNr(int ord) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("ordToElNr");
            }
            // Uses an offset of 1, the same as OE_OFFSET, so ordinal 1 maps to element 2, the
            // first element.
            return ord + 1;
        }
        /// <see cref="BaseSet.elnrToOrd"/>
        internal override int elnrToOrd() {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("elnrToOrd");
            }
            // Converts the element number held in ElementSpace.StackElnr instead of a parameter:
            // element 2 gives ordinal 1, and an out-of-range number gives OrdinalUndefined.
            if (m_ElementSpace.validElNr(ElementSpace.StackElnr)) {
                return ElementSpace.StackElnr - 1;
            } else {
                return Element.OrdinalUndefined;
            }
        }
        /// <see cref="BaseSet.checkInSetForWrite"/>
        internal override bool checkInSetForWrite(int elem) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("checkInSetForWrite");
            }
            // Every element counts as writable for this set.
            return true;
        }
        /// <see cref="ISet.empty"/>
        public override void empty() {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("empty");
            }
            readOnlyError();
        }
        /// <see cref="ISet.add(int)"/>
        public override void add(int label) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addLabel(int)");
            }
            readOnlyError();
        }
        /// <see cref="ISet.add(string)"/>
        public override void add(string label) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addLabel(char)");
            }
            readOnlyError();
        }
        /// <see cref="BaseSet.internalAddLabel(string)"/>
        internal override int internalAddLabel(string label) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("internalAddLabel(char)");
            }
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "The integer root set is readonly.");
            // -1 is the return value after localError has reported the read-only use.
            return -1;
        }
        /// <see cref="BaseSet.internalAddLabel(int)"/>
        internal override int internalAddLabel(int label) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("internalAddLabel(int)");
            }
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "The integer root set is readonly.");
            return -1;
        }
        /// <see cref="ISet.add(IElement)"/>
        public override void add(IElement elem) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("addElement");
            }
            readOnlyError();
        }
        /// <see cref="ISet.remove(int)"/>
        public override void remove(int label) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("deleteLabel(int)");
            }
            readOnlyError();
        }
        /// <see cref="ISet.remove(string)"/>
        public override void remove(string label) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("deleteLabel(char)");
            }
            readOnlyError();
        }
        /// <see cref="ISet.remove(IElement)"/>
        public override void remove(IElement elem) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("deleteElement");
            }
            readOnlyError();
        }
        /// <see cref="BaseSet.emptyRecursive"/>
        internal override void emptyRecursive() {
        }
        /// <see cref="BaseVector.appendLabels(string[])"/>
        public override void appendLabels(String[] labels) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("{0}: appendLabels( String[])", m_Name);
            }
            readOnlyError();
        }
        /// <see cref="BaseVector.setLabels(string[])"/>
        public override void setLabels(String[] labels) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("{0}: setLabels( String[])", m_Name);
            }
            readOnlyError();
        }
        /// <see cref="BaseVector.appendLabels(int[])"/>
        public override void appendLabels(int[] labels) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("{0}: appendLabels( int[])", m_Name);
            }
            readOnlyError();
        }
        /// <see cref="BaseVector.setLabels(int[])"/>
        public override void setLabels(int[] labels) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("{0}: setLabels( int[])", m_Name);
            }
            readOnlyError();
        }
        /// <see cref="BaseSet.getElements"/>
        internal override void getElements() {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <see cref="ElementSpace.dataAvailable"/>
        public override void dataAvailable() {
        }
    }
}

namespace Bravoza.core
{
    /// <summary>Base class for all the IElements used in the Bravoza-API code.
    /// </summary>
    abstract class BaseElement : IElement
    {
        /// <summary>
        /// Special element number values. All of them except NoElement lie at or below
        /// InvalidFrontier, so validNumber rejects them.
        /// </summary>
        internal const int UninitializedElement = -842150451;
        internal const int ElementNotPresent = -538976289;
        internal const int DeadElement = -559030611;
        internal const int FreeElement = -1161502462;
        internal const int NoElement = 0;
        internal const int InvalidFrontier = -536870913;

        /// <summary>
        /// Starts as uninitialised, which validNumber treats as invalid.
        /// </summary>
        protected int m_ElementNr = UninitializedElement;

        internal abstract int ElementNr { get; set; }

        internal abstract BaseSet getSet();
        internal abstract void reset();

        public abstract bool Readonly { get; }

        public abstract string Label { get; set; }
        public abstract int IntLabel { get; set; }
        public abstract int Ordinal { get; set; }

        public abstract void setEmpty();
        /// <summary>Checks if the element is empty.
        /// </summary>
        /// <returns>true if the element is empty. </returns>
        public abstract bool isEmpty();
        /// <summary>Checks if the label is allowed and sets the label.
        /// </summary>
        /// <returns>true if the label was accepted by the set.</returns>
        public abstract bool check_setLabel(string label);
        /// <summary>Checks if the label is allowed and sets the label.
        /// </summary>
        /// <returns>true if the label was accpeted by the set.</returns>
        public abstract bool check_setIntLabel(int label);
        /// <summary>Checks if the ordinal is allowed and sets the ordinal.
        /// </summary>
        /// <returns>true if the ordinal was accepted by the set.</returns>
        public abstract bool check_setOrdinal(int ord);

        /// <summary>Sets the label but performes no checking.</summary>
        public abstract void nocheck_setLabel(string label);
        /// <summary>Sets the label but performes no checking.</summary>
        public abstract void nocheck_setIntLabel(int label);

        /// <summary>Sets the label, adding the label to the set if it is not already there.</summary>
        /// <exception cref="InvalidUse">if the set is not addable.</exception>
        public abstract void add(string label);
        /// <summary>Sets the label, adding the label to the set if it is not already there.</summary>
        /// <exception cref="InvalidUse">if the set is not addable.</exception>
        public abstract void add(int label);

        public abstract void copy(IElement source);
        public abstract IElement clone();

        public abstract void close();

        /// <summary>
        /// True only above InvalidFrontier. NoElement (0) counts as valid.
        /// </summary>
        internal bool validNumber()
        {
            return ElementNr > InvalidFrontier;
        }
    }

    /// <summary>Wrapper class for a const  Bravoza.core.Element.
    /// Except for a few functions all modifying operations are reported
    /// as errors.
    /// </summary>
    sealed class ConstElement : BaseElement
    {
        ErrorHandler m_ErrorHandler;
        Element m_Element;
        internal ConstElement(Session session, Element element)
        {
            // The error handler is named after the element's set, so errors are reported against
            // that set.
            m_ErrorHandler = new ErrorHandler(session, element.m_Set.m_Name);
            m_Element = element;
        }

        void readOnlyError()
        {
            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "This element is readonly.");
        }

        public override void setEmpty() { readOnlyError(); }
        /// <summary>Checks if the element is empty.
        /// </summary>
        /// <returns>true if the element is empty. </returns>
        public override bool isEmpty() { return m_Element.isEmpty(); }
        public override bool check_setLabel(string label)
        {
            readOnlyError();
            return false;
        }
        public override bool check_setIntLabel(int label) 
        {
            readOnlyError();
            return false;
        }
        public override bool check_setOrdinal(int ord)
        {
            readOnlyError();
            return false;
        }

        public override void nocheck_setLabel(string label) { readOnlyError(); }
        public override void nocheck_setIntLabel(int label) { readOnlyError(); }

        public override void add(string label) { readOnlyError(); }
        public override void add(int label) { readOnlyError(); }

        /// <summary>
        /// Closing goes through readOnlyError too, so a caller cannot close the view's shared
        /// element through the wrapper.
        /// </summary>
        public override void close() { readOnlyError(); }

        internal override BaseSet getSet() {
            return m_Element.m_Set;
        }
        /// <summary>
        /// reset is passed through to the wrapped element, not blocked, even though the wrapper is
        /// read-only.
        /// </summary>
        internal override void reset() { m_Element.reset(); }

        internal override int ElementNr
        {
            get { return m_Element.ElementNr; }
            set { readOnlyError(); }
        }

        public override bool Readonly
        {
            get { return true; }
        }

        public override string Label
        {
            get { return m_Element.Label; }
            set { readOnlyError(); }
        }
        public override int IntLabel
        {
            get { return m_Element.IntLabel; }
            set { readOnlyError(); }
        }

        public override int Ordinal
        {
            get { return m_Element.Ordinal; }
            set { readOnlyError(); }
        }

        public override string ToString()
        {
            return m_Element.ToString();
        }

        public override void copy(IElement source)
        {
            readOnlyError();
        }

        /// <summary>
        /// Returns a clone of the wrapped Element, not of this wrapper, so the copy is writable and
        /// does not change as the view reads new values.
        /// </summary>
        public override IElement clone()
        {
            return m_Element.clone();
        }

    }
}

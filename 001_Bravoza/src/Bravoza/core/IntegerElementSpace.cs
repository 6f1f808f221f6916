using System;
using log4net;

namespace Bravoza.core {
    /// <summary>
    /// Element-space for integers.
    /// </summary>
    internal class IntegerElementSpace : ElementSpace {
        /// <summary>
        /// First accepted integer.
        /// </summary>
        internal const int FIRST_INT = -1073741820;
        /// <summary>
        /// First element number.
        /// </summary>
        internal const int FIRST_ELEM = 2;
        /// <summary>
        /// First ordinal number.
        /// </summary>
        internal const int FIRST_ORD = 1;
        /// <summary>
        /// Cardinality of the integer-#-index-space.
        /// </summary>
        internal const int CARD = 2147483640;
        /// <summary>
        /// One past the last accepted integer.
        /// </summary>
        internal const int END_INT = 1073741820;
        /// <summary>
        /// One past the last element number.
        /// </summary>
        internal const int END_ELEM = 2147483642;
        /// <summary>
        /// Add this to an accepted integer to obtain an element number.
        /// </summary>
        internal const int IE_OFFSET = 1073741822;
        /// <summary>
        /// Add this to an ordinal number to obtain an element number.
        /// </summary>
        internal const int OE_OFFSET = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="session"></param>
        internal IntegerElementSpace(Session session)
            : base(session, "Integers") {
        }
        /// <see cref="ElementSpace.getLabel"/>
        internal override string getLabel(int elnr) {
            // Integers have no string labels, so callers must use the integer value.
            return null;
        }
        /// <see cref="ElementSpace.validElNr"/>
        internal override bool validElNr(int elnr) {
            // The valid range is [2, 2147483642), that is, integers from -1073741820 up to
            // 1073741819 after subtracting IE_OFFSET.
            return (elnr >= FIRST_ELEM) && (elnr < END_ELEM);
        }
        /// <see cref="ElementSpace.onChanged"/>
        internal override void onChanged() {
        }
        /// <see cref="ElementSpace.isInteger"/>
        internal override bool isInteger() {
            return true;
        }
        /// <see cref="ElementSpace.realizeLabels"/>
        internal override void realizeLabels(int requestNr) {
        }
        /// <see cref="ElementSpace.resetError"/>
        internal override void resetError() {
        }
        /// <see cref="ElementSpace.getElement"/>
        internal override int getElement(string name) {
            // This element space never resolves string names and always returns this fixed number.
            return BaseElement.ElementNotPresent;
        }
        /// <see cref="ElementSpace.obtainElement"/>
        internal override bool obtainElement(String label) {
            return false;
        }
        /// <see cref="ElementSpace.rootSetDeleted"/>
        internal override bool rootSetDeleted(int elnr) {
            return false;
        }
    }
}

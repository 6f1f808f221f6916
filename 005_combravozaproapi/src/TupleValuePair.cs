using System;
using com.bravoza.pro.api.impl;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// A TupleValuePair represents a cell within a parameter. The tuple (ordered list of indices) is mapped
    /// to a value.
    /// </summary>
    /// <typeparam name="T">Type of data, either string or double.</typeparam>
    public class TupleValuePair<T>
    {
        /// <summary>
        /// Public fields with no checks; the length rule is enforced only by BaseParameter.add.
        /// </summary>
        public String[] tuple;
        public T value;

        /// <summary>
        /// Creates a new tuple and value pairing.
        /// </summary>
        /// <param name="tuple">a tuple (must have dimension length of parent parameter).</param>
        /// <param name="value">a string value (in case of BaseParameter&lt;string&gt;)</param>
        public TupleValuePair(String[] tuple, T value)
        {
            this.tuple = tuple;
            this.value = value;
        }

        /// <summary>
        /// Convert this object to a string (for debugging purposes only - not for functional use).
        /// </summary>
        /// <returns>a string representing this cell (tuple and value).</returns>
        public override string ToString()
        {
            // For example tuple ("a", "b") with value 3 shows "(a, b) : 3".
            return GetType() + "{ (" + ToStringHelper.Join(", ", tuple) + ") : " + value + " }";
        }
    }
}

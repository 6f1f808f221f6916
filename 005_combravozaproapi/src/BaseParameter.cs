using System;
using System.Collections.Generic;
using com.bravoza.pro.api.impl;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// A BaseParameter is the parent object of any identifier that supports values in cells, such as
    /// (multidimensional) parameters.
    /// </summary>
    /// <typeparam name="T">the type of the parameter, can be double or String.</typeparam>
    public abstract class BaseParameter<T> : Identifier
    {
        /// <summary>
        /// The list of cells.
        /// </summary>
        protected List<TupleValuePair<T>> data;
        /// <summary>
        /// The (fixed) dimension of this parameter.
        /// </summary>
        protected int dimension;

        /// <summary>
        /// Get the type of this identifier. Returned as an IdentifierType.
        /// </summary>
        public abstract IdentifierType IdentifierType { get; }

        /// <summary>
        /// Create a BaseParameter with a set dimension.
        /// </summary>
        /// <param name="dimension">the dimension of the parameter.</param>
        protected BaseParameter(int dimension)
        {
            // The dimension is fixed here; add rejects any tuple of a different length.
            this.dimension = dimension;
            data = new List<TupleValuePair<T>>();
        }

        /// <summary>
        /// Adds a cell within this parameter identified by a tuple and instantiated with a given value.
        /// </summary>
        /// <param name="tuple">the tuple identifying the cell of the parameter.</param>
        /// <param name="value">the value for that cell.</param>
        public void add(String[] tuple, T value)
        {
            // Only the length is checked; duplicate tuples are kept as separate cells, so
            // Cardinality counts them twice.
            if (tuple.Length != dimension)
            {
                throw new ArgumentException("dimension mismatch");
            }
            // The tuple array is stored as given, so later changes to it by the caller show up in
            // this cell.
            data.Add(new TupleValuePair<T>(tuple, value));
        }

        /// <summary>
        /// Returns the number of cells of this parameter.
        /// </summary>
        public int Cardinality
        {
            // Counts cells, not distinct tuples; a scalar has cardinality 1.
            get { return data.Count; }
        }

        /// <summary>
        /// Returns the dimension of this parameter.
        /// </summary>
        public int Dimension
        {
            get { return dimension; }
        }

        /// <summary>
        /// Returns the content of the parameter as a list of tuples and their corresponding value.
        /// </summary>
        public IList<TupleValuePair<T>> Data
        {
            // Returns the live list, so callers can add cells without the dimension check.
            get { return data; }
        }

        /// <summary>
        /// Converts this parameter to a string for debugging purposes only.
        /// </summary>
        /// <returns>a string representing this parameter (do not use for any functional purpose).</returns>
        public override string ToString()
        {
            return GetType() + "{ " + "Cardinality = " + Cardinality + ", Dimension = " + Dimension + ", data = " + ToStringHelper.Join(", ", data) + "}";
        }
    }
}

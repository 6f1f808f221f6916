using com.bravoza.pro.api.impl;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// A double precision parameter.
    /// </summary>
    public class Parameter : BaseParameter<double>
    {
        /// <summary>
        /// Creates a multidimensional parameter.
        /// </summary>
        /// <param name="dimension">the dimension of the set.</param>
        public Parameter(int dimension) : base(dimension)
        {

        }

        /// <summary>
        /// Creates a scalar parameter.
        /// </summary>
        /// <param name="value">the value for the scalar parameter.</param>
        public Parameter(double value) : base(0)
        {
            // Like the string scalar, a single cell keyed by an empty tuple.
            data.Add(new TupleValuePair<double>(new string[0], value));
        }

        /// <summary>
        /// Get the type of this identifier. Returns IdentifierType.Parameter.
        /// </summary>
        public override IdentifierType IdentifierType
        {
            // Used to tell double parameters apart from string ones.
            get { return IdentifierType.Parameter; }
        }
    }
}

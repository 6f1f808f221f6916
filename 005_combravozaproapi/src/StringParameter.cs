using System;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// A multi-dimensional string parameter.
    /// </summary>
    public class StringParameter : BaseParameter<String>
    {
        /// <summary>
        /// Create a scalar string parameter.
        /// </summary>
        /// <param name="value">the value for the parameter.</param>
        public StringParameter(string value) : base(0)
        {
            // A scalar is a dimension-0 parameter holding one cell with an empty tuple.
            data.Add(new TupleValuePair<String>(new string[0], value));
        }

        /// <summary>
        /// Create a multidimensional (depending on the dimension parameter) string parameter.
        /// </summary>
        /// <param name="dimension">the dimension of the parameter.</param>
        public StringParameter(int dimension) : base(dimension)
        {
        }

        /// <summary>
        /// Get the type of the identifier. Returns IdentifierType.StringParameter.
        /// </summary>
        public override IdentifierType IdentifierType
        {
            // Distinguishes string parameters from double ones when converting arguments.
            get { return IdentifierType.StringParameter; }
        }
    }
}

namespace com.bravoza.pro.api.impl
{
    /// <summary>
    /// The numeric values must match the argument codes used on the wire, so they cannot be
    /// renumbered.
    /// </summary>
    class ArgumentConstants
    {
        private ArgumentConstants()
        {
        }

        /**
	    *  Enum declaring the class of identifier.
	    *  This was introduced to make things more efficient since
	    *  it allows switch() statements over it.
	    */
        public enum IdentifierType
        {
            None = 0,

            SimpleSetRoot = 1,       // These correspond to C++ OS jobprocedure argument types.
            SimpleSetSubset = 2,

            CompoundSetRoot = 11,
            CompoundSetSubset = 12,

            SetRelation = 20,
            SetIndexed = 21,

            ParameterNumerics = 30,
            ParameterElements = 31,
            ParameterStrings = 32,
            ParameterUnits = 33,

            Variable = 40,

            VariableSuffix = 50,
            EquationSuffix = 51,
            ModelSuffix = 52,
            FileTokenSuffix = 53,

            Index = 60,

            ElementVariable = 70
        }

        /// <summary>
        /// Tells which value array of a ValueArray holds the data, for example doubleValue for
        /// Double.
        /// </summary>
        public enum Storage
        {
            Handle = 0,
            Double = 1,
            Int = 2,
            Binary = 3,
            String = 4
        }

    };
}

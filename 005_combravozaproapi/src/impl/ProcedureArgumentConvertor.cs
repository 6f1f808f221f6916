/*
 * Converts between wire ValueArray records and Parameter or StringParameter identifiers,
 * supporting only numeric parameters stored as doubles and string parameters stored as strings.
 * Outgoing conversion flattens a parameter's tuple-value pairs into a tuple list and a parallel
 * value array and sets the type and storage codes. Incoming conversion checks those codes, then
 * fills a new parameter of the given dimension pair by pair.
 */
using proarmiapi.Api;
using System.Collections.Generic;

namespace com.bravoza.pro.api.impl
{
    class ProcedureArgumentConvertor
    {
        internal static Identifier convertToIdentifier(ValueArray arg)
        {
            // Both codes must match a supported pair; for example ParameterNumerics with Int
            // storage falls through to the exception.
            if (arg.dataType == (int)ArgumentConstants.IdentifierType.ParameterStrings
                && arg.dataStorage == (int)ArgumentConstants.Storage.String)
            {
                return createStringArgument(arg);
            }

            if (arg.dataType == (int)ArgumentConstants.IdentifierType.ParameterNumerics
                && arg.dataStorage == (int)ArgumentConstants.Storage.Double)
            {
                return createToNumericArgument(arg);
            }
            throw new RuntimeException("Unexpected values type");
        }

        internal static ValueArray convertToPROValueArray(Identifier id)
        {
            // Dispatches on the runtime identifier type, then casts to the matching overload.
            switch (id.IdentifierType)
            {
                case IdentifierType.Parameter:
                    return convertToPROValueArray((Parameter)(id));
                case IdentifierType.StringParameter:
                    return convertToPROValueArray((StringParameter)(id));
                default:
                    throw new RuntimeException("Unsupported identifier-type");
            }
        }

        internal static ValueArray convertToPROValueArray(Parameter par)
        {
            ValueArray arg = new ValueArray();
            IList<Tuple> tuples;
            double[] values;
            convertToPROValueArray(par, out tuples, out values);
            arg.dataType = (sbyte)ArgumentConstants.IdentifierType.ParameterNumerics;   // NB: We always transmit tuples, so no simple set restrictions
            arg.dataStorage = (sbyte)ArgumentConstants.Storage.Double;
            arg.tuple = tuples;
            arg.doubleValue = values;
            // Cardinality and dimension are copied from the parameter so the receiver can size its
            // data.
            arg.card = par.Cardinality;
            arg.dimension = par.Dimension;
            return arg;
        }

        internal static ValueArray convertToPROValueArray(StringParameter sp)
        {
            ValueArray arg = new ValueArray();
            IList<Tuple> tuples;
            string[] values;
            convertToPROValueArray(sp, out tuples, out values);
            arg.dataType = (sbyte)ArgumentConstants.IdentifierType.ParameterStrings;            // NB: We always transmit tuples, so no simple set restrictions
            arg.dataStorage = (sbyte)ArgumentConstants.Storage.String;
            arg.tuple = tuples;
            arg.stringValue = values;
            arg.card = sp.Cardinality;
            arg.dimension = sp.Dimension;
            return arg;
        }

        static StringParameter createStringArgument(ValueArray arg)
        {
            StringParameter sp = new StringParameter(arg.dimension);
            convertToBaseParameter(arg.tuple, arg.stringValue, sp);
            return sp;
        }

        static Parameter createToNumericArgument(ValueArray arg)
        {
            Parameter p = new Parameter(arg.dimension);
            convertToBaseParameter(arg.tuple, arg.doubleValue, p);
            return p;
        }

        /// <summary>
        /// The values array has length Cardinality and is filled in Data's enumeration order, so
        /// tuple i pairs with value i; this relies on Data yielding exactly Cardinality pairs.
        /// </summary>
        static void convertToPROValueArray<T>(BaseParameter<T> basePar, out IList<Tuple> tuples, out T[] values)
        {
            tuples = new List<Tuple>();
            values = new T[basePar.Cardinality];
            int t = 0;
            foreach (TupleValuePair<T> tv in basePar.Data)
            {
                Tuple tuple = new Tuple();
                tuple.index = tv.tuple;
                tuples.Add(tuple);
                values[t] = tv.value;
                t++;
            }
        }

        static void convertToBaseParameter<T>(IList<Tuple> tuples, T[] values, BaseParameter<T> basePar)
        {
            // Checked before anything is added; 3 tuples with 2 values throw and leave the
            // parameter empty.
            if (tuples.Count != values.Length)
            {
                throw new RuntimeException("mismatch in tuple-value pairs");
            }
            for (int t = 0; t < tuples.Count; t++)
            {
                basePar.add(tuples[t].index, values[t]);
            }
        }
    }
}

/*
 * Scalar mock storing one Value of int, element, double or string type. Each constructor fixes the
 * remote type and the value type code (2, 3, 1, 5). Queries copy the error status and read
 * m_Value, while empty and setScalarValue change it and register the change, bumping the version.
 */
using System;
using rapi4net.RAPI;


namespace Bravoza.core.tests
{
    sealed class MockScalar : MockBaseData
    {
        internal Value m_Value;
        /// <summary>
        /// Set only by the element constructor; otherwise null, which getRange returns as is.
        /// </summary>
        String m_Range;

        internal MockScalar(String name, MockSession mockses, int value, bool readOnly)
            : base(mockses, name, Session.RemoteDataType.rtScalarInt, 2, readOnly)
        {
            m_Value = new Value();
            m_Value.setInt(value);
        }

        internal MockScalar(String name, MockSession mockses, int value, String range, bool readOnly)
            : base(mockses, name, Session.RemoteDataType.rtScalarElement, 3, readOnly)
        {
            m_Range = range;
            m_Value = new Value();
            m_Value.setElement(value);
        }

        internal MockScalar(String name, MockSession mockses, double value, bool readOnly)
            : base(mockses, name, Session.RemoteDataType.rtScalarDouble, 1, readOnly)
        {
            m_Value = new Value(value);
        }

        internal MockScalar(String name, MockSession mockses, String value, bool readOnly)
            : base(mockses, name, Session.RemoteDataType.rtScalarString, 5, readOnly)
        {
            m_Value = new Value(value);
        }

        /// <summary>
        /// Resets the value to the zero or empty default of this object's value type and registers
        /// a change.
        /// </summary>
        public override void empty(ref Status status)
        {
            m_ErrorSetter.copyStatus(status);
           getDefault(status,m_Value);

            setChanged();       
        }

        /// <summary>
        /// defvalue gets zeros of this value type and val gets the current value.
        /// </summary>
        public override void initScalar(ref Valuerecord defvalue, ref Valuerecord val, ref bool readOnly, ref Status status)
        {
            getDefault(status, defvalue);

            m_Value.GetValue(val);
            readOnly = m_Readonly;
            m_ErrorSetter.copyStatus(status);
        }

        public override string getRange(ref Status status)
        {
            m_ErrorSetter.copyStatus(status);
            return m_Range;
        }

        /// <summary>
        /// The tuple argument plays no part for a scalar. The result is true only when the current
        /// value differs from the zero default by Value.Equals, so a stored 0 or empty string is
        /// reported as not found while val is still filled.
        /// </summary>
        public override bool find(int[] tuple, ref Valuerecord val, ref Status status)
        {
            m_ErrorSetter.copyStatus(status);
            m_Value.GetValue(val);
            Value defVal = new Value();
            getDefault(status,defVal);
            if (!m_Value.Equals(defVal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the type and all three value slots from the record, then registers a change.
        /// </summary>
        public override void setScalarValue(Valuerecord val, ref Status status)
        {
            m_Value.type = val.type;
            m_Value.dval = val.dval;
            m_Value.ival = val.ival;
            m_Value.sval = val.sval;
            m_ErrorSetter.copyStatus(status);
            setChanged();
        }

        public override int getDataVersion()
        {
            return m_DataVersion;
        }
    }
}

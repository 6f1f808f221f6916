/*
 * A record of four integer fields, used by the record tests to check round trips through the
 * inserter and the extractor. insertSelf and extractSelf both address the fields by index into
 * names, in the same order.
 */
using System;

namespace armi4net.jsonenc.Test
{
    class MockRecord : IRecord
    {
        byte byteVal = 0;
        short shortVal = 0;
        int intVal = 0;
        long lVal = 0;

        public MockRecord()
        {
        }

        internal MockRecord(byte byteVal, short shortVal, int intVal, long lVal)
        {
            this.byteVal = byteVal;
            this.shortVal = shortVal;
            this.intVal = intVal;
            this.lVal = lVal;
        }

        public override Boolean Equals(object obj)
        {
            // An argument of another type fails this cast; null falls through to the base
            // comparison.
            MockRecord val = (MockRecord)obj;
            if (val != null)
            {
                return byteVal == val.byteVal
                    && shortVal == val.shortVal
                    && intVal == val.intVal
                    && lVal == val.lVal;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Index i names field i in insertSelf and extractSelf, so the ids 0 to 3 must follow this
        /// order.
        /// </summary>
        private static readonly string[] names = new string[] { "byteVal", "shortVal", "intVal", "lVal" };
        
        public void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractByte(0, ref byteVal);
            pe.extractShort(1, ref shortVal);
            pe.extractInt(2, ref intVal);
            pe.extractLong(3, ref lVal);
            pe.leaveScope();
        }
        
        public void insertSelf(IPacketInserter pi)
        {
            // insertRecord has already pushed this same scope. Pushing it again here resolves the
            // same names, and it is popped again before the method returns.
            pi.enterScope(getFieldNameScope());
            pi.insertByte(0, byteVal);
            pi.insertShort(1, shortVal);
            pi.insertInt(2, intVal);
            pi.insertLong(3, lVal);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return names;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Newtonsoft.Json.Linq;

namespace armi4net.jsonenc
{
    /// <summary>
    /// Writes typed values as properties of a JSON object, naming each property by looking up its
    /// index in the field-name array on top of the scope stack.
    /// </summary>
    class PacketInserter : IPacketInserter
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private ICore m_Core;
        private Packet m_Packet;
        /// <summary>
        /// Receives every inserted property. Records swap in a fresh object here and restore the
        /// parent afterwards.
        /// </summary>
        private JObject m_Active;               // active json bracket pair
        /// <summary>
        /// The top entry holds the field names of the scope currently being written. Each id passed
        /// to an insert method indexes into it.
        /// </summary>
        private Stack<string[]> m_ScopeStack;   // stack the scopes

        // constructor
        internal PacketInserter(ICore theCore, Packet thePacket, JObject active)
        {
            m_Core = theCore;
            m_Packet = thePacket;
            m_Active = active;

            m_ScopeStack = new Stack<string[]>();
        }

        // access the packet
        public IPacket getPacket()
        {
            return m_Packet;
        }

        // create a new scope level
        // strs contain names for identification
        public void enterScope(string[] strFieldNameScope)
        {
            m_ScopeStack.Push(strFieldNameScope);
        }

        // close a previously created scopelevel
        public void leaveScope()
        {
            m_ScopeStack.Pop();
        }

        // insert a string
        public void insertString(int id, string strVal)
        {
            // Throws if no scope has been entered or if id is outside the current name array. A
            // repeated name in the same object makes JObject.Add throw.
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], strVal));
        }

        // insert a boolean flag
        public void insertBool(int id, Boolean val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], val));
        }

        // insert a single byte
        public void insertByte(int id, byte val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], val));
        }

        // insert a 16bit short
        public void insertShort(int id, short val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], val));
        }

        // insert a 32bit int
        public void insertInt(int id, int val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], val));
        }

        // insert a 64bit long
        public void insertLong(int id, long val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], val));
        }

        // insert a 32bit float
        public void insertFloat(int id, float val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], val));
        }

        // insert a 64bit double
        public void insertDouble(int id, double val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], val));
        }

        /// <summary>
        /// Converts each element on its own so that nested arrays become nested JArrays rather than
        /// a single value.
        /// </summary>
        private JArray convertToTokenArray<T>(T[] x)
        {
            JToken[] tokens = new JToken[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                tokens[i] = convertToToken(x[i]);
            }
            return new JArray(tokens);
        }

        /// <summary>
        /// Boolean and Int32 arrays need their own branches because a value-type array cannot be
        /// cast to Object[]. Arrays of any other value type fail that cast. A null val throws at
        /// GetType.
        /// </summary>
        private JToken convertToToken(Object val)
        {
            Type aType = val.GetType();
            if (aType.IsArray)
            {
                if (aType.GetElementType() == typeof(Boolean))
                {
                    return convertToTokenArray((Boolean[])val);
                }
                if (aType.GetElementType() == typeof(Int32))
                {
                    return convertToTokenArray((Int32[])val);
                }
                return convertToTokenArray((Object[])val);
            }

            // Non-array values must be primitives that JValue accepts, such as string, bool or
            // numbers. Other types throw.
            return new JValue(val);
        }

        // insert an Any (object)
        public void insertAny(int id, Object val)
        {
            JProperty entry = new JProperty(m_ScopeStack.Peek()[id]);
            entry.Value = convertToToken(val);
            m_Active.Add(entry);
        }

        // insert a record, including entering a new scope
        public void insertRecord(int id, IRecord val)
        {
            // fasten your seatbelts
            JObject save = m_Active;
            m_Active = new JObject();
            enterScope(val.getFieldNameScope());
            val.insertSelf(this);             // unfold this record
            leaveScope();
            save.Add(new JProperty(m_ScopeStack.Peek()[id], m_Active));
            m_Active = save;
        }

        // insert a remote object, which is registered with an exchange
        public void insertObject<T>(int id, T val) where T : IObject
        {
            if (val == null)
            {
                insertInt(id, 0);        // zero represents null value
                return;
            }
            int localObjectId = val.getLocalObjectId();
            if (localObjectId == 0)
            {
                throw new InvalidUseException("(skeleton) object has not been activated"
                                            + " prior to inserting into the packet");
            }
            insertInt(id, localObjectId);
        }

        // insert a sequence of native strings
        public void insertStringSequence(int id, string[] val)
        {
            JProperty entry = new JProperty(m_ScopeStack.Peek()[id]);
            entry.Value = new JArray(val);
            m_Active.Add(entry);
        }

        // insert a sequence of native bools
        public void insertBoolSequence(int id, Boolean[] val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], new JArray(val)));
        }

        // insert a sequence of native bytes
        public void insertByteSequence(int id, byte[] val)
        {
            JArray arr = new JArray();
            foreach (byte x in val)
            {
                arr.Add(x);
            }
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], arr));
        }

        // insert a sequence of native shorts
        public void insertShortSequence(int id, short[] val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], new JArray(val)));
        }

        // insert a sequence of native ints
        public void insertIntSequence(int id, int[] val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], new JArray(val)));
        }

        // insert a sequence of native longs
        public void insertLongSequence(int id, long[] val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], new JArray(val)));
        }

        // insert a sequence of native floats
        public void insertFloatSequence(int id, float[] val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], new JArray(val)));
        }

        // insert a sequence of native doubles
        public void insertDoubleSequence(int id, double[] val)
        {
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], new JArray(val)));
        }

        // insert a sequence of Anyse
        public void insertAnySequence(int id, Object[] val)
        {
            JProperty entry = new JProperty(m_ScopeStack.Peek()[id]);
            entry.Value = convertToToken(val);
            m_Active.Add(entry);
        }

        // insert a sequence of records, where type(val[j]) == val[0].getClass().getName()
        public void insertRecordSequence<T>(int id, IList<T> aRecordList) where T : IRecord
        {
            // now insert n records into current "record"
            JArray arr = new JArray();
            JObject save = m_Active;
            for (int j = 0; j < aRecordList.Count; ++j)
            {
                // fasten your seatbelts
                IRecord rec = aRecordList[j];
                m_Active = new JObject();
                enterScope(rec.getFieldNameScope());
                rec.insertSelf(this);             // unfold this record
                leaveScope();
                arr.Add(m_Active);
            }
            m_Active = save;
            m_Active.Add(new JProperty(m_ScopeStack.Peek()[id], arr));
        }

    }
}

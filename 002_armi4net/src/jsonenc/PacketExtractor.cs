/*
 * Reads typed values out of a received JSON payload for records that describe their own fields. A
 * caller pushes a field-name array with enterScope. Each extract call then uses its integer id as
 * an index into the top array to get the JSON property name, and converts that property of the
 * current object (m_Active) to the requested type. Nested records and record lists switch m_Active
 * to the child object and push the child's own scope, restoring both afterwards. The public
 * extract methods, except extractRecord and extractObject, log any failure, such as an empty scope
 * stack, an id out of range or a failed conversion, and rethrow it wrapped in InternalException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Newtonsoft.Json.Linq;

namespace armi4net.jsonenc
{
    class PacketExtractor : IPacketExtractor
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ICore m_Core;

        private Packet m_Packet;

        /// <summary>
        /// Object whose properties are read; nested record extraction replaces it with the child
        /// object and puts it back afterwards.
        /// </summary>
        private JObject m_Active;

        /// <summary>
        /// The top entry maps field ids to property names for the record being extracted; with an
        /// empty stack every extract call fails.
        /// </summary>
        private Stack<String[]> m_ScopeStack;

        internal PacketExtractor(ICore theCore, Packet thePacket, JObject active)
        {
            m_Core = theCore;
            m_Packet = thePacket;
            m_Active = active;
            m_ScopeStack = new Stack<string[]>();
        }

        public IPacket Packet
        {
            get
            {
                return m_Packet;
            }
        }

        /// <summary>
        /// Scopes nest, so each enterScope must be matched by exactly one leaveScope, or later ids
        /// are looked up in the wrong name array.
        /// </summary>
        public void enterScope(String[] strFieldNameScope)
        {
            m_ScopeStack.Push(strFieldNameScope);
        }

        public void leaveScope()
        {
            // Popping an empty stack throws InvalidOperationException.
            m_ScopeStack.Pop();
        }

        public void extractString(int id, ref string strVal)
        {
            try
            {
                // Example: with {"name","age"} on top of the stack, id 1 reads the property "age"
                // of the current object.
                strVal = m_Active.Value<String>(m_ScopeStack.Peek()[id]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractString: ", ex);
                }
                throw new InternalException("extractString:", ex);
            }
        }

        public void extractBool(int id, ref Boolean val)
        {
            try
            {
                val = m_Active.Value<bool>(m_ScopeStack.Peek()[id]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractBool: ", ex);
                }
                throw new InternalException("extractBool:", ex);
            }
        }

        public void extractByte(int id, ref byte val)
        {
            try
            {
                // A JSON number outside 0..255 fails the byte conversion, and the error is wrapped
                // like any other.
                val = m_Active.Value<byte>(m_ScopeStack.Peek()[id]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractByte: ", ex);
                }
                throw new InternalException("extractByte:", ex);
            }
        }

        public void extractShort(int id, ref short val)
        {
            try
            {
                // Values outside -32768..32767 fail the short conversion.
                val = m_Active.Value<short>(m_ScopeStack.Peek()[id]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractShort: ", ex);
                }
                throw new InternalException("extractShort:", ex);
            }
        }

        public void extractInt(int id, ref int val)
        {
            try
            {
                val = m_Active.Value<int>(m_ScopeStack.Peek()[id]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractInt: ", ex);
                }
                throw new InternalException("extractInt:", ex);
            }
        }

        public void extractLong(int id, ref long val)
        {
            try
            {
                val = m_Active.Value<long>(m_ScopeStack.Peek()[id]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractLong: ", ex);
                }
                throw new InternalException("extractLong:", ex);
            }
        }

        public void extractFloat(int id, ref float val)
        {
            try
            {
                val = m_Active.Value<float>(m_ScopeStack.Peek()[id]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractFloat: ", ex);
                }
                throw new InternalException("extractFloat:", ex);
            }
        }

        public void extractDouble(int id, ref double val)
        {
            try
            {
                val = m_Active.Value<double>(m_ScopeStack.Peek()[id]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractDouble: ", ex);
                }
                throw new InternalException("extractDouble:", ex);
            } 
        }

        private Object[] extractAnySequence(JArray arr)
        {
            Object[] val = new Object[arr.Count];
            for (int i = 0; i < arr.Count; i++)
            {
                val[i] = extractAny(arr[i]);
            }
            return val;
        }

        /// <summary>
        /// Maps a JSON token to a plain .NET value: arrays become object[] (recursively), booleans
        /// become bool, integers int, floats double and strings string; null, objects and every
        /// other token type throw.
        /// </summary>
        private Object extractAny(JToken token)
        { 
            switch (token.Type)
            { 
                case JTokenType.Array:
                    JArray jarr = (JArray)token;
                    return extractAnySequence(jarr);
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Integer:
                    // An integer token too large for int, such as 3000000000, fails this cast
                    // instead of becoming a long.
                    return (int)token;
                case JTokenType.Float:
                    return (double)(double)token;
                case JTokenType.String:
                    return (String)token;
                default:
                    throw new InternalException("extractAny: incompatible type '"+token.Type+"'");
            } 
        }

        public void extractAny(int id, ref Object val)
        {
            try
            {
                // The indexer returns null for a missing property, so reading token.Type fails,
                // and the failure is wrapped below.
                val = extractAny(m_Active[m_ScopeStack.Peek()[id]]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractAny: ", ex);
                }
                throw new InternalException("extractAny:", ex);
            }
        }

        public void extractRecord<T>(int id, ref T val) where T : IRecord, new()
        {
            // The current object is saved so it can be restored once the nested record has read
            // its fields from the child object.
            JObject orgActive = m_Active;
            m_Active = m_Active.Value<JObject>(m_ScopeStack.Peek()[id]);
            // An instance supplied by the caller is filled in place; only a null reference gets a
            // new T.
            if (val == null)
            {
                val = new T();
            }
            // The child record supplies its own field-name array, so the ids it uses index that
            // array and not the parent's.
            this.enterScope(val.getFieldNameScope());
            val.extractSelf(this);
            this.leaveScope();
            m_Active = orgActive;
        }

        public void extractObject<T>(int id, ref T val) where T : IObject
        {
            // Object references go to the core's extractStub, which receives this extractor and
            // the field id.
            m_Core.extractStub<T>(this, id, ref val);
        }

        private void extractSequence<T>(JArray jArr, ref T[] val)
        {
            val = new T[jArr.Count];
            int i = 0;
            foreach (T tvar in jArr.Values<T>())
            {
                val[i] = tvar;
                i++;
            }
        }

        /// <summary>
        /// Always allocates a new array of the JSON array's length, discarding any array passed in,
        /// and fills it with each element converted to T; for example, [1,2,3] read as int gives
        /// int[3] {1,2,3}.
        /// </summary>
        private void extractSequence<T>(int id, ref T[] val)
        {
            // A missing property gives a null array here; the Count access below then fails, and
            // the public callers wrap that failure.
            JArray jArr = m_Active.Value<JArray>(m_ScopeStack.Peek()[id]);
            val = new T[jArr.Count];
            int i = 0;
            foreach (T tvar in jArr.Values<T>())
            {
                val[i] = tvar;
                i++;
            }
        }

        public void extractStringSequence(int id, ref string[] val)
        {
            try
            {
                extractSequence<string>(id, ref val);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractStringSequence: ", ex);
                }
                throw new InternalException("extractStringSequence:", ex);
            }
        }

        public void extractBoolSequence(int id, ref Boolean[] val)
        {
            try
            {
                extractSequence<Boolean>(id, ref val);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractBoolSequence: ", ex);
                }
                throw new InternalException("extractBoolSequence:", ex);
            }
        }

        public void extractByteSequence(int id, ref byte[] val)
        {
            try
            {
                extractSequence<byte>(id, ref val);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractByteSequence: ", ex);
                }
                throw new InternalException("extractByteSequence:", ex);
            }
        }

        public void extractShortSequence(int id, ref short[] val)
        {
            try
            {
                extractSequence<short>(id, ref val);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractShortSequence: ", ex);
                }
                throw new InternalException("extractShortSequence:", ex);
            }
        }

        public void extractIntSequence(int id, ref int[] val)
        {
            try
            {
                extractSequence<int>(id, ref val);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractIntSequence: ", ex);
                }
                throw new InternalException("extractIntSequence:", ex);
            }
        }

        public void extractLongSequence(int id, ref long[] val)
        {
            try
            {
                extractSequence<long>(id, ref val);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractLongSequence: ", ex);
                }
                throw new InternalException("extractLongSequence:", ex);
            }
        }

        public void extractFloatSequence(int id, ref float[] val)
        {
            try
            {
                extractSequence<float>(id, ref val);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractFloatSequence: ", ex);
                }
                throw new InternalException("extractFloatSequence:", ex);
            }
        }

        public void extractDoubleSequence(int id, ref double[] val)
        {
            try
            {
                extractSequence<double>(id, ref val);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractDoubleSequence: ", ex);
                }
                throw new InternalException("extractDoubleSequence:", ex);
            }
        }

        public void extractAnySequence(int id, ref object[] val)
        {
            try
            {
                // The cast fails when the property is not a JSON array; the elements may be of
                // mixed types, each converted by extractAny.
                val = extractAnySequence((JArray)m_Active[m_ScopeStack.Peek()[id]]);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractAnySequence: ", ex);
                }
                throw new InternalException("extractAnySequence:", ex);
            }
        }

        /// <summary>
        /// Appends to the given list instead of replacing it, creating a list only when the
        /// reference is null; each element is read into a fresh T under that record's own scope.
        /// </summary>
        public void extractRecordSequence<T>(int id, ref IList<T> aRecordList)
            where T : IRecord, new()
        {
            try
            {
                JArray jChildren = m_Active.Value<JArray>(m_ScopeStack.Peek()[id]);
                if (aRecordList == null)
                {
                    aRecordList = new List<T>();
                }
                // Children<JObject>() yields only the object elements, so array entries that are
                // not objects are skipped.
                foreach (JObject jObj in jChildren.Children<JObject>())
                {
                    // m_Active is swapped for each element; if one element fails, the records
                    // added before it stay in the list.
                    JObject orgActive = m_Active;
                    m_Active = jObj;
                    T record = new T();
                    enterScope(record.getFieldNameScope());
                    record.extractSelf(this);
                    this.leaveScope();
                    aRecordList.Add(record);
                    m_Active = orgActive;
                }
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("extractRecordSequence: ", ex);
                }
                throw new InternalException("extractRecordSequence:", ex);
            }
        }
    }
}

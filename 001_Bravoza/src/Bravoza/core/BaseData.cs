/*
 * Abstract base for client-side data objects: each wraps a rapi4net data handle, belongs to a
 * Session and carries a name, a read-only flag and an error handler. A user count decides when a
 * user close really releases the handle. setUserUsing raises the count and close lowers it. Only
 * reaching zero runs internalClose, which closes the wrapped handle and then has the Session drop
 * the object. Subclasses supply the type properties, empty, init and onChanged.
 */
namespace Bravoza.core
{
    using log4net;
    using Bravoza;
    using rapi4net.RAPI;
    using System;

    abstract class BaseData : Bravoza.IData, IBravozaObject
    {
        internal String m_Name;
        internal bool m_ReadOnly;
        protected int m_UsedByUser;

        protected rapi4net.RAPI.IData m_Wrapped;

        protected Session m_Session;

        protected int m_Card = -1;

        internal ErrorHandler m_ErrorHandler;

        internal BaseData(rapi4net.RAPI.IData wrapped, Session session, String name)
        {
            m_Wrapped=wrapped;
            m_Name = name;
            m_Session = session;
        }
        
        internal Session Session
        {
            get { return m_Session; }
        }
        
        public override String ToString()
        {
            return m_Name;
        }

        public virtual void close()
        {
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: close", m_Name);
            }
            // Only the call that brings the count to exactly zero releases anything: after two
            // setUserUsing calls, the first close leaves 1 and does nothing, and the second
            // reaches 0 and closes.
            if (--m_UsedByUser == 0)
            {
                // An InternalException from the release is passed to the error handler instead of
                // leaving close.
                try
                {
                    internalClose();
                }
                catch (Bravoza.core.InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                }
            }
        }

        /// <summary>
        /// Releases regardless of the user count and without the catch used in close, so an
        /// InternalException reaches the caller.
        /// </summary>
        internal virtual void closeAll()
        {
            internalClose();
        }
        /// <summary>
        /// Closes the remote handle first, then asks the Session to forget this object.
        /// </summary>
        internal virtual void internalClose()
        {
            m_Wrapped.close();
            m_Session.closeData(this);
        }

        /// <summary>
        /// Drops the references to the handle, error handler and session; after this getWrapped
        /// returns null, and close would hit a null reference.
        /// </summary>
        internal virtual void dtor()
        {
            m_Wrapped = null;
            m_ErrorHandler = null;
            m_Session = null;
        }

        internal void setUserUsing()
        {
            m_UsedByUser++;
        }

        internal bool usedByUser()
        {
            return m_UsedByUser > 0;
        }

        internal rapi4net.RAPI.IData getWrapped()
        {
            return m_Wrapped;
        }

        ///<summary> Check if data is read only, and generate exception.</summary>
        internal void errorIfReadOnly()
        {
            if (m_ReadOnly)
            {
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Write attempt on read only data.");
            }
        }
        internal abstract void onChanged(int dataversion = -1);

        internal abstract void init();

        ////////////////
        //
        // From IBravozaObject

        public String Name
        {
            get { 
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: get_Name", m_Name);
                }
                return m_Name;
            }
        }

        // From IData
        public abstract Bravoza.DataType DataType { get; }

        public abstract Bravoza.ValueType ValueType { get; }

        public abstract int Dimension { get; }

        public abstract int Cardinality { get; }

        // From IData
        public abstract void empty();

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        internal virtual void onFlushesTimeOut()
        {
        }

        /// <summary>
        /// Gives a lower-case name for the value type, for example vtInteger gives "int"; any value
        /// not listed gives "value type".
        /// </summary>
        internal virtual String valuetype()
        {
            switch (ValueType)
            {
                case Bravoza.ValueType.vtDouble:
                    return "double";
                case Bravoza.ValueType.vtInteger:
                    return "int";
                case Bravoza.ValueType.vtString:
                    return "string";
                case Bravoza.ValueType.vtElement:
                    return "element";
                default:
                    return "value type";
            }
        }
        
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A second logger with a "trace." prefix, for example trace.Bravoza.core.BaseData, so the
        /// debug tracing in Name can be switched on apart from the info logging in close.
        /// </summary>
        private static readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
    }
}

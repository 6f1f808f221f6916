/*
 * Holds one scalar value read from the wrapped rapi4net data object and caches its cardinality: 0
 * when the value equals the default, 1 when it differs, and -1 when it is stale. init loads the
 * default, the current value and the read-only flag through initScalar. onChanged marks the cache
 * stale, and retrieveValue, called from Cardinality, fetches the value again only while the cache
 * is stale. handleNewValue marks the scalar dirty in the session before it writes m_Value to the
 * wrapped object. The typed setValue overloads and value accessors here only pass valuetype() to
 * the error handler and return placeholders, so subclasses override the ones they support.
 */
using System;
using System.Reflection;
using log4net;
using log4net.Core;
using rapi4net.RAPI;

namespace Bravoza.core
{
    internal abstract class BaseScalar : BaseData, IScalarData
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// init compares these two values to get the starting cardinality, and handleNewValue
        /// writes m_Value, so a subclass must update m_Value before it calls handleNewValue.
        /// </summary>
        protected rapi4net.RAPI.Value m_Value = new rapi4net.RAPI.Value();
        protected rapi4net.RAPI.Value m_Default = new rapi4net.RAPI.Value();

        internal BaseScalar(rapi4net.RAPI.IData wrapped, Session session, String name) : base(wrapped, session, name)
        {
            // Each scalar gets its own error handler bound to its session and name, which replaces
            // the handler set by the base constructor. init still uses the session's handler.
            m_ErrorHandler = new ErrorHandler(session, name);
        }

        override internal  void dtor()
        {
            // Both value references are dropped before the base teardown, so later value access on
            // this object throws a NullReferenceException.
            m_Value = null;
            m_Default = null;
            base.dtor();
        }

	    internal override void init()
	    {
            if (logger.IsDebugEnabled)
                logger.DebugFormat("{0}: initScalar()", m_Name);

            rapi4net.RAPI.Valuerecord def = m_Default;
            rapi4net.RAPI.Valuerecord val = m_Value;
		    try
		    {
                // initScalar takes def, val, m_ReadOnly and status by reference.
                m_Session.m_ErrorHandler.safeCall(delegate(ref rapi4net.RAPI.Status status) { m_Wrapped.initScalar(ref def, ref val, ref m_ReadOnly, ref status); }, "initScalar");
			    // A value equal to the default counts as absent (cardinality 0); any other value
			    // counts as one present value (cardinality 1).
			    m_Card = m_Default.Equals(m_Value) ? 0 : 1;
		    }
		    catch (InternalException e)
		    {
			    // On failure the wrapped object is closed first, then the same exception goes to
			    // the caller.
			    m_Wrapped.close();
			    throw e;
		    }
	    }

        override internal void onChanged(int dataversion = -1)
        {
            if (logger.IsDebugEnabled)
                logger.DebugFormat("{0}: onChanged()", m_Name);
            // -1 marks the cache stale, so the next retrieveValue calls find again instead of
            // returning the old m_Card.
            m_Card = -1;
        }

        override public DataType DataType
        {
        get
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: get_dataType()", m_Name);
                return Bravoza.DataType.tScalar;
            }
        }

        /// <summary>
        /// Retrieve the value from Bravoza
        /// </summary>
        internal virtual void retrieveValue()
        {
            // Only a stale cardinality (-1) causes a fetch; a cached 0 or 1 returns without
            // calling the wrapped object.
            if (m_Card < 0)
            {
                if (logger.IsDebugEnabled)
                    logger.DebugFormat("{0}: retrieveValue", m_Name);

                rapi4net.RAPI.Valuerecord val = m_Value;
                int[] rc = new int[1];
                // find returns whether a value exists, and val is passed by reference. For
                // example, true gives cardinality 1 and false gives 0, which also clears the stale
                // flag.
                m_ErrorHandler.safeCall(delegate(ref rapi4net.RAPI.Status status) { m_Card = m_Wrapped.find(rc, ref val, ref status) ? 1 : 0; }, "find");
            }
        }

        override public int Dimension
        {get
        {
            return 0;}

        }

        override public int Cardinality
        {get
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: getCardinality()", m_Name);

            try
            {
                retrieveValue();
                return m_Card;
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
                // The -1 returned after a handled error is outside the 0/1 range of a real
                // cardinality, so callers can tell the two apart.
                return -1;
            }
        }
        }

        /// <summary>
        /// Marks this scalar dirty and writes its value back
        /// </summary>
        internal void handleNewValue()
        {
            if (logger.IsDebugEnabled)
                logger.DebugFormat("{0}: handleNewValue()", m_Name);

            // Because the dirty flag is set before the write, the session has this scalar marked
            // even when setScalarValue fails.
            m_Session.setScalarDirty(this);
            m_ErrorHandler.safeCall(delegate(ref rapi4net.RAPI.Status status) { m_Wrapped.setScalarValue(m_Value, ref status); }, "set value");
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual void setValue(double value)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: setValue({1})", m_Name,value);

            // This base version stores nothing; subclasses override it to keep the value.
            m_ErrorHandler.eSetDouble(valuetype());
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual void setValue(int value)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: setValue({1})", m_Name,value);

            m_ErrorHandler.eSetInt(valuetype());
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual void setValue(IElement value)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: setValue({1})", m_Name,((BaseElement)value).ElementNr);

            m_ErrorHandler.eSetElement(valuetype());
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual void setValue(String value)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: setValue({1})", m_Name,value);

            m_ErrorHandler.eSetString(valuetype());
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual IElement createElementValue()
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: createElementValue", m_Name);

            // The error handler receives the value type, and null is returned only as a
            // placeholder.
            m_ErrorHandler.eGetElement(valuetype());
            return null;
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual int Int
        {get
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: get_Int", m_Name);

            // The error handler receives the value type; the 0 below is a placeholder that
            // overriding types replace with the real value.
            m_ErrorHandler.eGetInt(valuetype());
            return 0;
        }
        set
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: set_Int", m_Name);

            m_ErrorHandler.eSetInt(valuetype());
        }
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual double Double
        {get
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: get_Double", m_Name);

            // As with Int, the 0 below is only a placeholder after the error handler call.
            m_ErrorHandler.eGetDouble(valuetype());
            return 0;
        }
        set
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: set_Double", m_Name);

            m_ErrorHandler.eSetDouble(valuetype());
        }
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual String String
        {get
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: get_String", m_Name);

            // The null below is a placeholder; subclasses return the real string.
            m_ErrorHandler.eGetString(valuetype());
            return null;
        }
        set
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: set_String", m_Name);

            m_ErrorHandler.eSetString(valuetype());
        }
        }

        /// <exception cref="RunTimeError">If an RunTimeError happened</exception>
        public virtual IElement Element
        {get
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: get_Element", m_Name);

            // The null below is a placeholder; subclasses return the real element.
            m_ErrorHandler.eGetElement(valuetype());
            return null;
        }
        set
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: set_Element", m_Name);

            m_ErrorHandler.eSetElement(valuetype());
        }
        }
    }
}

/*
 * Gives every multidimensional data view a common base: it holds the wrapped rapi4net data object,
 * the owning MultiDimAdmin, an optional private copy of a Filter and the set of iterators opened
 * on the view. Lifecycle calls fan out to those iterators: onChanged marks each one out of date,
 * internalClose tells each its parent closed and destroys it, and dtor destroys them and drops
 * every reference. Every typed read, write, insert and bulk setValues call here defaults to
 * reporting through the ErrorHandler with the view's value-type name, so a subclass overrides only
 * the accessors that fit its ValueType.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using log4net;

namespace Bravoza.core
{
	abstract internal class BaseView : IDataView
	{
        internal ErrorHandler m_ErrorHandler;
		internal MultiDimAdmin m_Admin;
        internal Filter m_Filter;
        internal string m_LogName;

        static private readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A second logger under the "trace." name prefix carries the per-call debug lines, so in
        /// log4net's name hierarchy they can be switched on apart from the class logger.
        /// </summary>
        static private readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

        protected global::rapi4net.RAPI.IData m_Wrapped;
        internal int m_Card = -1;

        /// <summary>
        /// Iterators created on this view; onChanged, internalClose and dtor all walk this set, so
        /// it must not be changed from inside those loops or the HashSet enumerator throws.
        /// </summary>
        internal HashSet<BaseViewIterator> m_Iterators = new HashSet<BaseViewIterator>();

		/// <summary>
		/// The ErrorHandler is built from the admin's session and name, so admin must be non-null.
		/// A filtered view keeps its own Filter copy and gets a log name with the admin's current
		/// view count appended, e.g. admin "m" holding 2 views gives "m_2"; an unfiltered view logs
		/// under the admin name alone.
		/// </summary>
		internal BaseView(global::rapi4net.RAPI.IData wrapped, MultiDimAdmin admin, Filter filter)
		{
            m_Wrapped = wrapped;
            m_Admin = admin;
			m_ErrorHandler = new ErrorHandler(m_Admin.Session, m_Admin.m_Name);
            if (filter != null)
            {                
                m_Filter = new Filter(filter);
                m_LogName = m_Admin.m_Name + "_" + m_Admin.m_Views.Count.ToString();
            }
            else
            {
                m_Filter = null;
                m_LogName = m_Admin.m_Name;
            }
		}

		/// <summary>
		/// Reports the admin's name, not the suffixed m_LogName, so filtered and unfiltered views
		/// of one admin share a name.
		/// </summary>
		public String Name
		{
			get
			{
				return m_Admin.m_Name;
			}
		}

        public abstract void close();

        /// <summary>
        /// Closes the view's own filter copy, then calls parentClosed and then dtor on each
        /// iterator; the set is emptied only after the loop, because removing inside the foreach
        /// would throw.
        /// </summary>
        internal virtual void internalClose()
        {
            if (m_Filter != null)
            {
                m_Filter.close();
            }
            foreach(BaseViewIterator it in m_Iterators)
            {
                it.parentClosed();
                it.dtor();
            }
            m_Iterators.Clear();
        }

        /// <summary>
        /// Destroys the iterators still registered and nulls the references; afterwards the view is
        /// unusable, and a second dtor or any onChanged call would hit the null m_Iterators set.
        /// </summary>
        internal virtual void dtor()
        {
            foreach(BaseViewIterator it in m_Iterators)
            {
                it.dtor();
            }
            m_Iterators = null;
            m_Admin = null;
            m_Filter = null;
            m_ErrorHandler = null;
        }

        /// <summary>
        /// Forwards dataversion, -1 when omitted, to every registered iterator's setOutOfDate.
        /// </summary>
        internal virtual void onChanged(int dataversion = -1)
        {
            foreach (BaseViewIterator it in m_Iterators)
            {
                it.setOutOfDate(dataversion);
            }
        }


        /// <summary>
        /// Destroys the iterator before dropping it from the set and returns true even when it was
        /// not registered.
        /// </summary>
        internal bool removeIterator(BaseViewIterator it)
        {
            it.dtor();
            m_Iterators.Remove(it);
            return true;
        }

        public abstract DataType DataType { get; }

        public abstract ValueType ValueType { get; }

        public abstract int Dimension { get; }

        public abstract int Cardinality { get; }

        public abstract void empty ();

        public abstract ISetData getIndexDomain(int dimension);

        public abstract IIterator createIterator(int tuplesAhead);

        public abstract IIterator createIterator();

        /// <summary>
        /// Default read for views that hold no doubles: it logs the tuple through
        /// BaseTuple.toLogString, reports through eGetDouble with the valuetype() name and returns
        /// 0 only if the handler returns. The getInt, getElement and getString overloads below
        /// follow the same pattern with their own handler call and a 0 or null result.
        /// </summary>
        public virtual double getDouble(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: findDouble<reg>({1})", m_LogName, ((BaseTuple)tuple).toLogString());
            }
            m_ErrorHandler.eGetDouble(valuetype());
            return 0;
        }

        public virtual Int32 getInt(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: getInt<reg>({1})", m_LogName, ((BaseTuple)tuple).toLogString());
            }
            m_ErrorHandler.eGetInt(valuetype());
            return 0;
        }

        public virtual IElement getElement(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: getElement", m_LogName);
            }
            m_ErrorHandler.eGetElement(valuetype());
            return null;
        }

        public virtual String getString(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: getString", m_LogName);
            }
            m_ErrorHandler.eGetString(valuetype());
            return null;
        }

        /// <summary>
        /// Same defaults for the Bravoza.Tuple overloads; these trace only the view name, not the
        /// tuple.
        /// </summary>
        public virtual double getDouble(Bravoza.Tuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: findDouble", m_LogName);
            }
            m_ErrorHandler.eGetDouble(valuetype());
            return 0;
        }

        public virtual Int32 getInt(Bravoza.Tuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: getInt", m_LogName);
            }
            m_ErrorHandler.eGetInt(valuetype());
            return 0;
        }

        public virtual IElement getElement(Bravoza.Tuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: getElement", m_LogName);
            }
            m_ErrorHandler.eGetElement(valuetype());
            return null;
        }

        public virtual String getString(Bravoza.Tuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: getString", m_LogName);
            }
            m_ErrorHandler.eGetString(valuetype());
            return null;
        }

        /// <summary>
        /// Uses the element-read handler, so a view without element values reports this the same
        /// way as getElement.
        /// </summary>
        public virtual IElement createElementValue()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: createElementValue()", m_LogName);
            }
            m_ErrorHandler.eGetElement(valuetype());
            return null;
        }

        /// <summary>
        /// Write defaults pair each value kind with its handler: double with eSetDouble, int with
        /// eSetInt, IElement with eSetElement and String with eSetString; the &lt;reg&gt; trace tag
        /// marks the ITuple form and &lt;conv&gt; the Bravoza.Tuple form.
        /// </summary>
        public virtual void setValue(ITuple tup, double val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setvalue<reg,double>({1})", m_LogName, ((BaseTuple)tup).toLogString());
            }
            m_ErrorHandler.eSetDouble(valuetype());
        }

        public virtual void setValue(Bravoza.Tuple tup, double val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setvalue<conv,double>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetDouble(valuetype());
        }

        public virtual void setValue(ITuple tup, Int32 val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setvalue<reg,int>({1})", m_LogName, ((BaseTuple)tup).toLogString());
            }
            m_ErrorHandler.eSetInt(valuetype());
        }

        public virtual void setValue(Bravoza.Tuple tup, Int32 val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setvalue<conv,int>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetInt(valuetype());
        }

        public virtual void setValue(ITuple tup, IElement val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setvalue<reg,elem>({1})", m_LogName, ((BaseTuple)tup).toLogString());
            }
            m_ErrorHandler.eSetElement(valuetype());
        }

        public virtual void setValue(Bravoza.Tuple tup, IElement val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setvalue<conv,elem>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetElement(valuetype());
        }

        public virtual void setValue(ITuple tup, String val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setvalue<reg,string>({1})", m_LogName, ((BaseTuple)tup).toLogString());
            }
            m_ErrorHandler.eSetString(valuetype());
        }

        public virtual void setValue(Bravoza.Tuple tup, String val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setvalue<conv,string>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetString(valuetype());
        }

        /// <summary>
        /// The insert defaults report through the eSet handler call in each body and read neither
        /// the value nor the bool flag.
        /// </summary>
        public virtual void insert(Bravoza.Tuple tup, Double val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert<double>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetDouble(valuetype());
        }

        public virtual void insert(Bravoza.Tuple tup, Int32 val, bool b)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert<int, b>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetInt(valuetype());
        }

        public virtual void insert(Bravoza.Tuple tup, Int32 val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert<int>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetInt(valuetype());
        }

        public virtual void insert(Bravoza.Tuple tup, IElement val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert<elem>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetElement(valuetype());
        }

        public virtual void insert(Bravoza.Tuple tup, String val, bool b)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert<str, b>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetElement(valuetype());
        }

        public virtual void insert(Bravoza.Tuple tup, String val)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert<str>({1})", m_LogName, tup);
            }
            m_ErrorHandler.eSetString(valuetype());
        }

        /// <summary>
        /// The plain and CMO forms of each array type report through the same handler, so a
        /// subclass must override both to accept that type in bulk.
        /// </summary>
        public virtual void setValues(double[] values)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValues()", m_LogName);
            }
            m_ErrorHandler.eSetDouble(valuetype());
        }
        public virtual void setValuesCMO(double[] values)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValues()", m_LogName);
            }
            m_ErrorHandler.eSetDouble(valuetype());
        }

        public virtual void setValues(Int32[] values)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValues()", m_LogName);
            }
            m_ErrorHandler.eSetInt(valuetype());
        }
        public virtual void setValuesCMO(Int32[] values)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValues()", m_LogName);
            }
            m_ErrorHandler.eSetInt(valuetype());
        }

        public virtual void setValues(String[] values)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValues()", m_LogName);
            }
            m_ErrorHandler.eSetString(valuetype());
        }
        public virtual void setValuesCMO(String[] values)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValues()", m_LogName);
            }
            m_ErrorHandler.eSetString(valuetype());
        }

        public abstract bool flush();

        abstract internal void frontendSetEmpty();

        public abstract ITuple createTuple();

        public abstract bool tupleCompatible(ITuple tup);

        public abstract bool tupleValid(ITuple tup);

        /// <summary>
        /// Maps ValueType to the lowercase word passed to the ErrorHandler calls above, e.g.
        /// vtInteger gives "int"; any other enum value yields the generic "value type".
        /// </summary>
        internal virtual string valuetype ()
		{
            switch (ValueType)
            {
                case global::Bravoza.ValueType.vtDouble: return "double";
                case global::Bravoza.ValueType.vtInteger: return "int";
                case global::Bravoza.ValueType.vtString: return "string";
                case global::Bravoza.ValueType.vtElement: return "element";
                default: return "value type";
            }
		}
	}
}

/*
 * Implements a zero-dimensional data view: a single value kept in m_Value next to a default kept
 * in m_Default, both tied to a wrapped rapi4net data object. The public getters, setters, insert
 * and setValues overloads share one shape. Writes first check that the view is not read-only, and
 * typed calls check that any tuple is zero-dimensional. Each then calls a protected virtual
 * internalGet or internalSet method whose base version only reports a cast error, and an
 * InternalException goes to the error handler while a neutral value is returned. m_Card is the
 * shared state: 0 when empty, 1 when a value is held, and -1 when stale after a change
 * notification. Reads go through prepareForRead, which refetches the value only while m_Card is
 * -1; writes end in doWrite, which marks the session dirty, pushes m_Value to the wrapped object
 * and notifies the admin.
 */
using System;
using System.Text;

using log4net;
using rapi4net;
using System.Reflection;


namespace Bravoza.core
{
	/// <summary>
	/// Abstract base for scalar views; the typed internal accessors declared virtual below report
	/// cast errors unless a derived class overrides them.
	/// </summary>
	abstract class BaseScalarDataView : BaseView, IScalarDataView, IScalarData
	{
		/// <summary>
		/// Logger named after the declaring type, obtained through reflection so the line needs no
		/// type name.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Second logger placed under a "trace." prefix of the full type name, so it can be
		/// switched on separately from the main logger.
		/// </summary>
		private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.FullName);

		/// <summary>
		/// Current scalar value record: filled by initScalar and find, and sent to setScalarValue
		/// by doWrite.
		/// </summary>
		protected rapi4net.RAPI.Value m_Value = new rapi4net.RAPI.Value();
		/// <summary>
		/// Default value record; initValueAndDefault compares it with m_Value to decide whether the
		/// scalar starts empty.
		/// </summary>
		protected rapi4net.RAPI.Value  m_Default = new rapi4net.RAPI.Value();

		internal BaseScalarDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin admin, Filter filter) : base (wrapped, admin, filter)
		{
		}

		public override void close()
		{
			try
			{
				// internalClose runs first; if it throws an InternalException, removeView is
				// skipped and the view stays registered with the admin.
				internalClose();
				m_Admin.removeView(this);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		internal override void dtor()
		{
			// Drops both value records before the base teardown runs.
			logger.DebugFormat("{0}: dtor", m_LogName);
			m_Value = null;
			m_Default = null;
			base.dtor();
		}

		/// <summary>
		/// Asks the wrapped object to fill the default, the current value and a read-only flag,
		/// then derives the first m_Card from them.
		/// </summary>
		internal void initValueAndDefault()
		{
			logger.DebugFormat("{0}: init", m_LogName);
			// Filled by initScalar but not used after the call.
			bool ro = false;  // read only
			// A ref argument must have exactly the parameter's type, so the fields, declared as
			// Value, are passed through locals typed Valuerecord.
			rapi4net.RAPI.Valuerecord def = m_Default;
			rapi4net.RAPI.Valuerecord val = m_Value;

			this.m_Admin.m_ErrorHandler.safeCall(
				delegate(ref rapi4net.RAPI.Status status)
				{
					// Runs inside safeCall, which supplies the status by ref and gets the name
					// "initScalar" for its error handling.
					m_Wrapped.initScalar(ref def, ref val, ref ro, ref status);
				}
				, "initScalar"
				);

			// Example: a default of 0 and a value of 0 give m_Card 0 (empty); a value of 5 against
			// a default of 0 gives m_Card 1.
			m_Card = ! m_Default.Equals(m_Value) ? 1 : 0;
		}

		internal override void onChanged(int dataVersion)
		{
			// dataVersion is only logged; any change notification marks the value stale.
			logger.DebugFormat("{0}: onChanged({1})", m_LogName, dataVersion);
			// -1 makes the next prepareForRead call retrieveValue, so the fetch is deferred until
			// a read actually happens.
			m_Card = -1;
		}
	
		public override DataType DataType
		{
			get
			{
				logger.DebugFormat("{0}: getType", m_LogName);
				// Scalars always report tScalar, and Dimension below is always 0.
				return DataType.tScalar;
			}
		}
	
		public override int Dimension
		{
			get
			{
				logger.DebugFormat("{0}: getValueType", m_LogName);
				return 0;
			}
		}
	
		public override int Cardinality
		{
			get
			{
				logger.DebugFormat("{0}: getCardinality", m_LogName);
				try
				{
					// Refreshes a stale m_Card first, so the caller sees 0 or 1 unless an error
					// occurred.
					return internalGetCardinality();
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
					// -1 signals failure here, which is also the internal "stale" marker.
					return -1;
				}
			}
		}

		public override void empty()
		{
			logger.DebugFormat("{0}: empty()", m_LogName);
			try
			{
				// Throws or reports before anything is changed when the session is read-only.
				m_Admin.errorIfReadOnly();
				// A view already known to be empty (0) skips the write; a stale -1 still goes
				// through frontendSetEmpty and doWrite.
				if ( m_Card != 0 )
				{
					frontendSetEmpty();
					doWrite();
				}
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		//=============================================================
		//	setValue()
		//=============================================================
		public void setValue(double value)
		{
			// Each setValue overload follows the same pattern: read-only check, then the matching
			// virtual internalSet method.
			logger.DebugFormat("{0}: setValue[double]({1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				internalSetDoubleValue(value);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public void setValue(int value)
		{
			logger.DebugFormat("{0}: setValue[int]({1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				// The insert-into-range flag is false for plain set operations; only the insert
				// overloads that take it forward a caller's choice.
				internalSetIntValue(value, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

        public override bool flush()
        {
			// A scalar view keeps nothing to push here, so flush does nothing and always returns
			// false.
			logger.DebugFormat("{0}: flush()", m_LogName);
            return false;
        }

		public void setValue(IElement value)
		{
			// The log line casts value to BaseElement, so value must be a non-null BaseElement or
			// this line throws before the try block.
			logger.DebugFormat("{0}: setValue[IElement]({1})", m_LogName, ((BaseElement)value).ElementNr);
			try
			{
				m_Admin.errorIfReadOnly();
				internalSetElementValue(value);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public void setValue(string value)
		{
			logger.DebugFormat("{0}: setValue[String]({1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				internalSetStringValue(value, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		//=============================================================
		public override IElement createElementValue()
		{
			// Always reports through eGetElement with this view's value type, whatever that type
			// is; null is returned only if that call returns normally.
			logger.DebugFormat("{0}: createElementValue()", m_LogName);
			// Exception ! even for strings
			m_ErrorHandler.eGetElement(this.valuetype());
			return null;
		}

		//=============================================================
		// foo.ToString or foo.getString, Java + .net
		//=============================================================
		public int Int
		{
			get
			{
				logger.DebugFormat("{0}: asInt", m_LogName);
				try
				{
					// The admin is prepared and a stale value refetched before the typed read, so
					// the getter never returns a value from before the last change notification.
					prepareForRead();
					return internalGetIntValue();
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
					// On error the getter returns 0, which cannot be told apart from a stored 0;
					// the Double, String and Element getters do the same with 0.0 or null.
					return 0;
				}
			}
			set
			{
				try
				{
					// Property setters apply the same read-only check as setValue, then the same
					// typed internal setter.
					m_Admin.errorIfReadOnly();
					internalSetIntValue(value, false);
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
				}
			}
		}

		public double Double
		{
			get
			{
				logger.DebugFormat("{0}: asDouble", m_LogName);
				try
				{
					prepareForRead();
					return internalGetDoubleValue();
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
					return 0.0;
				}
			}
			set
			{
				try
				{
					m_Admin.errorIfReadOnly();
					internalSetDoubleValue(value);
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
				}
			}
		}

		public string String
		{
			get
			{
				logger.DebugFormat("{0}: asString", m_LogName);
				try
				{
					prepareForRead();
					return internalGetStringValue();
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
					return null;
				}
			}
			set
			{
				try
				{
					m_Admin.errorIfReadOnly();
					internalSetStringValue(value, false);
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
				}
			}
		}

		public IElement Element
		{
			get
			{
				logger.DebugFormat("{0}: asElement", m_LogName);
				try
				{
					prepareForRead();
					return internalGetElementValue();
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
					return null;
				}
			}
			set
			{
				try
				{
					m_Admin.errorIfReadOnly();
					internalSetElementValue(value);
				}
				catch(InternalException e)
				{
					m_ErrorHandler.handleException(e);
				}
			}
		}

		//=============================================================
		// Shared Helper methods
		//=============================================================
		internal virtual void retrieveValue()
		{
			// Bug 15167 - lazy retrieve
			// dereference if the value is not set
			if ( m_Card < 0 )
			{
				// Runs only while m_Card is negative, so repeated reads after one fetch do not
				// call find again until onChanged resets it.
				logger.DebugFormat("{0}: retrieveValue", m_LogName);
				// Typed as Valuerecord so it can be passed by ref to find, for the same reason as
				// in initValueAndDefault.
				rapi4net.RAPI.Valuerecord val = m_Value;
				m_ErrorHandler.safeCall(
					delegate(ref rapi4net.RAPI.Status status)
					{
						// A one-element index array passed to find; a scalar has no index values
						// to give.
						int[] q = new int[1];
						// find's boolean result becomes the cardinality: true gives 1 (a value
						// exists), false gives 0 (empty).
						m_Card = (m_Wrapped.find(q, ref val, ref status) ? 1 : 0);
					}
					,"find"
					);
			}
		}

		/// <summary>
		/// Pushes m_Value to the wrapped object and notifies the admin; the caller must already
		/// have placed the new value in m_Value.
		/// </summary>
		internal void doWrite()
		{
			logger.DebugFormat("{0}: doWrite()", m_LogName);
			// Saved because the admin notification below may mark views stale; restoring it keeps
			// this view's own state instead of forcing a find on the next read.
			int OldCard = m_Card;
			// The admin is prepared for a synchronous write before the session is flagged and the
			// value is sent.
			m_Admin.prepareForSyncWrite();
			// The session is marked dirty before the wrapped write, so it is marked even if
			// setScalarValue reports an error.
			m_Admin.Session.setDirty();
			m_ErrorHandler.safeCall(
				delegate(ref rapi4net.RAPI.Status status)
				{
					m_Wrapped.setScalarValue( m_Value, ref status );
				}
				, "setScalarValue"
				);
			// -1 is passed as the data version, and notifying the admin lets other views on the
			// same data mark themselves stale.
			m_Admin.onChanged(-1);
			m_Card = OldCard;
		}

		//=============================================================
		private void prepareForRead()
		{
			logger.DebugFormat("{0}: prepareForRead()", m_LogName);
			// Admin-level preparation comes before the lazy fetch, so retrieveValue sees the
			// admin's current state.
			m_Admin.prepareForRead();
			retrieveValue();
		}

		//-------------------------------------------------------------
		private bool checkScalarTuple(ITuple tup, bool bGiveLocalError)
		{
			// A null tuple is rejected; the error is reported only when bGiveLocalError is true,
			// and false is returned either way.
			if(tup == null)
			{
				if(bGiveLocalError)
				{
					m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "scalar '" + m_LogName + "': tuple argument cannot be null.");
				}
				return false;
			}
			// Only a zero-dimensional tuple fits a scalar; for example a tuple of dimension 1
			// fails here.
			if(tup.Dimension != 0)
			{
				if(bGiveLocalError)
				{
					m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "scalar '" + m_LogName + "': tuple dimension must be 0.");
				}
				return false;
			}
			return true;
		}

		//-------------------------------------------------------------
		private bool checkScalarTuple(Bravoza.Tuple tup, bool bGiveLocalError)
		{
			if(tup == null)
			{
				if(bGiveLocalError)
				{
					m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "scalar '" + m_LogName + "': tuple argument cannot be null.");
				}
				return false;
			}
			// Same rule as the ITuple overload, but this concrete Tuple is measured by the length
			// of its argument array.
			if(tup.m_Args.Length != 0)
			{
				if(bGiveLocalError)
				{
					m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "scalar '" + m_LogName + "': tuple dimension must be 0.");
				}
				return false;
			}
			return true;
		}

		//-------------------------------------------------------------
		private void checkScalarTuple(ITuple tup)
		{
			// The result is discarded; whether a bad tuple stops the caller depends on what
			// localError does.
			checkScalarTuple(tup, true);
		}
    
		//-------------------------------------------------------------
		private void checkScalarTuple(Bravoza.Tuple tup)
		{
			checkScalarTuple(tup, true);
		}

		//-------------------------------------------------------------
		private void prepareForRead(ITuple tuple)
		{
			// The tuple is checked before any read preparation.
			checkScalarTuple(tuple);
			prepareForRead();
		}

		//-------------------------------------------------------------
		private void prepareForRead(Bravoza.Tuple tuple)
		{
			checkScalarTuple(tuple);
			prepareForRead();
		}

		//-------------------------------------------------------------
		//	get read
		//-------------------------------------------------------------
		public override double getDouble(ITuple tuple)
		{
			logger.DebugFormat("{0}: findDouble(ITuple)", m_LogName);
			try
			{
				// This overload checks its tuple; the Bravoza.Tuple overload and the getInt,
				// getElement and getString overloads call the tuple-less prepareForRead, so their
				// tuple is not inspected.
				prepareForRead(tuple);
				return internalGetDoubleValue();
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				// On error 0 is returned, as in the other typed getters that return a number.
				return 0;
			}
		}

		public override double getDouble(Bravoza.Tuple tuple)
		{
			logger.DebugFormat("{0}: findDouble(Tuple)", m_LogName);
			try
			{
				prepareForRead();
				return internalGetDoubleValue();
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return 0;
			}
		}

        public override int getInt(ITuple tuple)
        {
			logger.DebugFormat("{0}: getInt(ITuple)", m_LogName);
			try
			{
				prepareForRead();
				return internalGetIntValue();
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return 0;
			}
        }

		public override int getInt(Bravoza.Tuple tuple)
		{
			logger.DebugFormat("{0}: getInt(Tuple)", m_LogName);
			try
			{
				prepareForRead();
				return internalGetIntValue();
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return 0;
			}
		}

		public override IElement getElement(ITuple tuple)
		{
			logger.DebugFormat("{0}: getElement(ITuple)", m_LogName);
			try
			{
				prepareForRead();
				return internalGetElementValue();
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return null;
			}
		}

		public override IElement getElement(Bravoza.Tuple tuple)
		{
			logger.DebugFormat("{0}: getElement(Tuple)", m_LogName);
			try
			{
				prepareForRead();
				return internalGetElementValue();
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return null;
			}
		}

		public override string getString(ITuple tuple)
		{
			logger.DebugFormat("{0}: getString(ITuple)", m_LogName);
			try
			{
				prepareForRead();
				return internalGetStringValue();
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return null;
			}
		}

		public override string getString(Bravoza.Tuple tuple)
		{
			logger.DebugFormat("{0}: getString(Tuple)", m_LogName);
			try
			{
				prepareForRead();
				return internalGetStringValue();
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return null;
			}
		}

		//=============================================================
		/**
		* @see bravoza.IScalarView#getIndexDomain(int)
		* @param dimension	
		*/
		public override ISetData getIndexDomain(int dimension)
		{
			logger.DebugFormat("{0}: getIndexDomain()", m_LogName, dimension);
			// A scalar has no dimensions, so any request for an index domain is an error; null is
			// returned only if directError returns.
			m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "scalar '" + m_LogName + "' index domain not applicable.");
			return null;
		}

		//=============================================================
		/**
		* The createIterator method returns an iterator over the data.
		* <P> 
		*  The value of <code>tuplesAhead</code> is ignored
		*  @param tuplesAhead	the number of tuple to look ahead
		*  @returns		a data iterator
		*/
		public override IIterator createIterator (int tuplesAhead)
		{
			logger.DebugFormat("{0}: createIterator({1})", m_LogName, tuplesAhead);
			// The view passes itself twice to the iterator constructor; tuplesAhead is not used.
			BaseViewIterator iter = new ScalarViewIterator(this, this);
			// Registered in the view's iterator list so the base class can track it.
			m_Iterators.Add(iter);
			return iter;
		}
	
		/**
		* The createIterator function returns an iterator over the data.
		* @returns a data iterator
		*/
		public override IIterator createIterator ()
		{
			logger.DebugFormat("{0}: createIterator()", m_LogName);
			// Passes 1, but that count has no effect because tuplesAhead is ignored.
			return createIterator(1); // 1 by default
		}

		//=============================================================
		/** createTuple()
		*
		* This function can be used to create a tuple suitable to work with this
		* data object. Please note that you may fill the dimension argument only once.
		*/
		public override ITuple createTuple()
		{
			logger.DebugFormat("{0}: createTuple()", m_LogName);
			// Builds a tuple of dimension 0 with no argument array, which is the only shape
			// checkScalarTuple accepts.
			return new Tuple(m_Admin.Session, 0, null);
		}

		//=============================================================
		/**
		* Sets the data at the given position to the specified value
		* @param pos	the position in the data
		* @param value	the value to set
		* @see IScalarDataView#setScalarValue(double)
		*/
		public override void setValue(ITuple pos, double value)
		{
			logger.DebugFormat("{0}: setValue[double](ITuple {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				// The tuple is checked only for shape; its contents play no part in the write.
				checkScalarTuple(pos);
				internalSetDoubleValue(value); // scalar tuple can be empty
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Sets the data at the given position to the specified value
		* @param pos	the position in the data
		* @param value	the value to set
		* @see IScalarDataView#setScalarValue(double)
		*/
		public override void setValue(Bravoza.Tuple pos, double value)
		{
			logger.DebugFormat("{0}: setValue[double](Tuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				// scalar tuple can be empty
				internalSetDoubleValue(value);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Sets the data at the given position to the specified value
		* @param pos	the position in the data
		* @param value	the value to set
		*/
		public override void setValue(ITuple pos, int value)
		{
			logger.DebugFormat("{0}: setValue[int](ITuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				// Same order for every tuple-taking setter: read-only check, tuple check, typed
				// internal setter.
				checkScalarTuple(pos);
				internalSetIntValue(value, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Sets the data at the given position to the specified value
		* @param pos	the position in the data
		* @param value	the value to set
		*/
		public override void setValue(Bravoza.Tuple pos, int value)
		{
			logger.DebugFormat("{0}: setValue[string](Tuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetIntValue(value, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Sets the data at the given position to the specified value
		* @param pos	the position in the data
		* @param value	the value to set
		*/
		public override void setValue(ITuple pos, IElement value)
		{
			logger.DebugFormat("{0}: setValue[IElement](ITuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetElementValue(value);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Sets the data at the given position to the specified value
		* @param pos	the position in the data
		* @param value	the value to set
		*/
		public override void setValue(Bravoza.Tuple pos, IElement value)
		{
			// As in setValue(IElement), the log cast requires a non-null BaseElement.
			logger.DebugFormat("{0}: setValue[string](Tuple, {1})", m_LogName, ((BaseElement)value).ElementNr);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetElementValue(value);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Sets the data at the given position to the specified value
		* @param pos	the position in the data
		* @param value	the value to set
		*/
		public override void setValue(ITuple pos, string value)
		{
			logger.DebugFormat("{0}: setValue[string](ITuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetStringValue(value, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Sets the data at the given position to the specified value
		* @param pos	the position in the data
		* @param value	the value to set
		*/
		public override void setValue(Bravoza.Tuple pos, string value)
		{
			logger.DebugFormat("{0}: setValue[string](Tuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetStringValue(value, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}
	
		public override bool tupleCompatible(ITuple tuple)
		{
			logger.DebugFormat("{0}: tupleCompatible(ITuple)", m_LogName);
			try
			{
				// Calls the checker with reporting off, so an unfit tuple just gives false with no
				// error.
				return checkScalarTuple(tuple, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return false;
			}
		}

		public override bool tupleValid(ITuple tuple)
		{
			logger.DebugFormat("{0}: tupleValid(ITuple)", m_LogName);
			try
			{
				// Uses the same quiet shape check as tupleCompatible, so both methods always agree
				// for a scalar.
				return checkScalarTuple(tuple, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return false;
			}
		}

		//=============================================================
		/**
		* Insert keyword. On scalars this sets the value.
		* @param pos	the position in the data, typically void (empty tuple)
		* @param value	value to insert	
		*/
		public override void insert(Bravoza.Tuple pos, double value)
		{
			logger.DebugFormat("{0}: insert[double](Tuple, {1})", m_LogName, value);
			try
			{
				// On a scalar, insert sets the single value; there is no position to add.
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetDoubleValue(value); // scalar tuple can be empty
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Insert keyword. On scalars this sets the value.
		* @param pos	the position in the data, typically void (empty tuple)
		* @param value	value to insert	
		*/
		public override void insert(Bravoza.Tuple pos, int value, bool insertIntoRange)
		{
			logger.DebugFormat("{0}: insert[int](Tuple, {1}, ?)", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				// The caller's insertIntoRange flag is forwarded unchanged, unlike the plain
				// overload below, which passes false.
				internalSetIntValue(value, insertIntoRange);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public override void insert(Bravoza.Tuple pos, int value)
		{
			logger.DebugFormat("{0}: insert[int](Tuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetIntValue(value, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		} 

		/**
		* Insert keyword. On scalars this sets the value.
		* @param pos	the position in the data, typically void (empty tuple)
		* @param value	value to insert	
		*/
		public override void insert(Bravoza.Tuple pos, IElement value)
		{
			logger.DebugFormat("{0}: insert[IElement](Tuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetElementValue(value);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Insert keyword. On scalars this sets the value.
		* @param pos	the position in the data, typically void (empty tuple)
		* @param value	value to insert	
		*/
		public override void insert(Bravoza.Tuple pos, string value, bool insertIntoRange)
		{
			logger.DebugFormat("{0}: insert[String](Tuple, {1}, ? )", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetStringValue(value, insertIntoRange);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/**
		* Insert keyword. On scalars this sets the value.
		* @param pos	the position in the data, typically void (empty tuple)
		* @param value	value to insert	
		*/
		public override void insert(Bravoza.Tuple pos, string value)
		{
			logger.DebugFormat("{0}: insert[String](Tuple, {1})", m_LogName, value);
			try
			{
				m_Admin.errorIfReadOnly();
				checkScalarTuple(pos);
				internalSetStringValue(value, false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public override string ToString()
		{
			// With a filter the text lists the admin name and each filter element; for example a
			// name x and two elements a and b give x'(@a,@b).
			if ( m_Filter != null )
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(m_Admin.Name);
				sb.Append("'(");
				for ( int D = 0; D < m_Filter.Dimension; D++ )
				{
					if ( D > 0 ) sb.Append(",");
					sb.Append("@");
					sb.Append(m_Filter.getElement(D).ToString());
				}
				sb.Append(")");
				return sb.ToString();
			} else {
				// Without a filter the log name stands for the view.
				return m_LogName;
			}
		}

		//=============================================================
		//=============================================================
		private void typeErrorWrite(string argument, string valuetype)
		{
			// Argument order is "from argument to value type" for writes, the reverse of
			// typeErrorRead below.
			m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Cannot cast from '" + argument + "' to '" + valuetype + "'.");
		}

		//-------------------------------------------------------------
		private void typeErrorRead(string valuetype, string argument)
		{
			m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Cannot cast from '" + valuetype + "' to '" + argument + "'.");
		}

		//-------------------------------------------------------------
		protected virtual void internalSetDoubleValue(double value)
		{
			logger.DebugFormat("{0}: internalSetDoubleValue({1})", m_LogName, value);
			// The base class reports a cast error; a derived class that holds doubles overrides
			// this to write the value.
			typeErrorWrite("double", this.valuetype());
		}

		//-------------------------------------------------------------
		protected virtual double internalGetDoubleValue()
		{
			logger.DebugFormat("{0}: internalGetDoubleValue()", m_LogName);
			typeErrorRead(this.valuetype(), "double");
			// Placeholder return, used only if localError returns instead of throwing.
			return 0; // pseudo
		}

		//-------------------------------------------------------------
		protected virtual void internalSetIntValue(int value, bool bIfElementParameterInsertElemIntoRange)
		{
			logger.DebugFormat("{0}: internalSetIntValue({1})", m_LogName, value);
			// Int writes fail the same way unless a derived class overrides this.
			typeErrorWrite("int", this.valuetype());
		}

		//-------------------------------------------------------------
		protected virtual int internalGetIntValue()
		{
			logger.DebugFormat("{0}: internalGetIntValue()", m_LogName);
			typeErrorRead(this.valuetype(), "int");
			return 0;
		}

		//-------------------------------------------------------------
		protected virtual void internalSetElementValue(IElement value)
		{
			// Logs through a BaseElement cast before reporting, so value must be a non-null
			// BaseElement.
			logger.DebugFormat("{0}: internalSetElementValue({1})", m_LogName, ((BaseElement)value).ElementNr);
			typeErrorWrite("IElement", this.valuetype());
		}

		//-------------------------------------------------------------
		protected virtual IElement internalGetElementValue()
		{
			logger.DebugFormat("{0}: internalGetElementValue()", m_LogName);
			typeErrorRead(this.valuetype(), "IElement");
			return null;
		}

		//-------------------------------------------------------------
		protected virtual void internalSetStringValue(string value, bool bIfElementParameterInsertElemIntoRange)
		{
			logger.DebugFormat("{0}: internalSetStringValue({1})", m_LogName, value);
			typeErrorWrite("String", this.valuetype());
		}

		//-------------------------------------------------------------
		protected virtual string internalGetStringValue()
		{
			// Default string read reports a cast error and returns null as a placeholder.
			logger.DebugFormat("{0}: internalGetStringValue()", m_LogName);
			typeErrorRead(this.valuetype(), "String");
			return null; // pseudo
		}

		//-------------------------------------------------------------
		private void checkSetValues(int arraysize)
		{
			// Read-only is checked before the size, so a read-only session is reported even for a
			// well-sized array.
			m_Admin.errorIfReadOnly();
			// A scalar accepts exactly one value; for example an array of 2 or 0 elements is
			// reported as invalid use.
			if ( arraysize != 1 )
			{
				m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Scalar views have 1 value.");
			}
		}
		
		/** 
		* See IDataView.SetValues
		* @param values	the array of parameter values
		*/
		public override void setValues(double[] values)
		{
			logger.DebugFormat("{0}: SetValues()", m_LogName);
			try
			{
				// values[0] is read only after checkSetValues, so an empty array is reported
				// before indexing.
				checkSetValues(values.Length);
				internalSetDoubleValue(values[0]);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public override void setValuesCMO(double[] values)
		{
			// For a single value, the CMO variant behaves exactly like setValues.
			logger.DebugFormat("{0}: SetValuesCMO()", m_LogName);
			try
			{
				checkSetValues(values.Length);
				internalSetDoubleValue(values[0]);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public override void setValues(int[] values)
		{
			logger.DebugFormat("{0}: SetValues()", m_LogName);
			try
			{
				checkSetValues(values.Length);
				internalSetIntValue(values[0], false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public override void setValuesCMO(int[] values)
		{
			logger.DebugFormat("{0}: SetValuesCMO()", m_LogName);
			try
			{
				checkSetValues(values.Length);
				internalSetIntValue(values[0], false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public override void setValues(string[] values)
		{
			logger.DebugFormat("{0}: SetValues()", m_LogName);
			try
			{
				checkSetValues(values.Length);
				internalSetStringValue(values[0], false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		public override void setValuesCMO(string[] values)
		{
			logger.DebugFormat("{0}: SetValuesCMO()", m_LogName);
			try
			{
				checkSetValues(values.Length);
				internalSetStringValue(values[0], false);
			}
			catch(InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

		/// <summary>
		/// Used by the Cardinality getter; it propagates InternalException instead of handling it.
		/// </summary>
		internal int internalGetCardinality()
		{
			// Refreshes a stale -1 through retrieveValue, so the returned count is 0 or 1 after a
			// successful find.
			prepareForRead();
			return m_Card;
		}
	}
}

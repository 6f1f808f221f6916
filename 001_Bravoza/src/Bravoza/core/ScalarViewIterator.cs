/*
 * Iterates a zero-dimensional view by stepping a position counter through the scalar view's
 * cardinality. The value getters work only at position 0 with a non-empty view; otherwise they
 * report invalid use and return a default. Given a separate scalar view, the iterator owns it,
 * closes it and passes on changes. When parent and scalar are the same object, `close` instead
 * removes this iterator from the parent's `m_Iterators`.
 */
using System;
using System.Reflection;
using log4net;

namespace Bravoza.core
{
	sealed class ScalarViewIterator:BaseViewIterator
	{
		private static readonly ILog logger= LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly	ILog tracer= LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.FullName);


		BaseView m_Parent;
		BaseScalarDataView m_ScalarView;
		Tuple m_Tuple;

		bool m_OwnsScalarView;
		int m_CurrentPosition= -1;

		public ScalarViewIterator(BaseView parent, BaseScalarDataView scalar)
		{
			m_Parent= parent;
			m_ScalarView= scalar;
			// Owned only when the scalar view is a different object from the parent.
			m_OwnsScalarView= ! ( ReferenceEquals(m_Parent, m_ScalarView));
			m_Tuple= new Tuple(m_Parent.m_Admin.Session);
		}

		public override void close()
		{
			if(!m_OwnsScalarView)
			{
				m_Parent.m_Iterators.Remove(this);
			}
			internalClose();
		}

		internal void internalClose()
		{
			if(m_OwnsScalarView)
			{
				m_ScalarView.close();
			}
			m_Tuple.close();
		}

		public override bool tupleValid(ITuple tuple)
		{
			return m_ScalarView.tupleValid(tuple);
		}

		public override void reset()
		{
			m_CurrentPosition= -1;
		}

		/// <summary>
		/// With cardinality 1, the first call moves -1 to 0 and returns true, and the second moves
		/// to 1 and returns false. With cardinality 0, it returns false at once.
		/// </summary>
		public override bool next()
		{
			if(++m_CurrentPosition > m_ScalarView.Cardinality - 1)
			{
				return false;
			}
			return true;
		}

		public override int Dimension
		{
			get
			{
				return 0;
			}
		}

		public override ITuple createTuple()
		{
			return m_Parent.createTuple();
		}

		public override void getTuple(ITuple tuple)
		{

		}

		public override ITuple Tuple
		{
			get
			{
				return m_Tuple;
			}
		}

		/// <summary>
		/// Anything but exactly position 0 on a non-empty view counts as off position.
		/// </summary>
		void onPosition()
		{
			int nCard= m_ScalarView.internalGetCardinality();
			if(m_CurrentPosition != 0 || nCard == 0)
			{
				m_ScalarView.m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Not currently on position.");
			}
		}

		public override double Double
		{
			get
			{
				try
				{
					onPosition();
					return m_ScalarView.Double;
				}
				catch(InternalException ex)
				{
					m_ScalarView.m_ErrorHandler.handleException(ex);
				}
				// Reached only when `handleException` returns instead of throwing; 0.0 is then the
				// value.
				return 0.0;
			}
		}

		public override int Int
		{
			get
			{
				try
				{
					onPosition();
					return m_ScalarView.Int;
				}
				catch(InternalException ex)
				{
					m_ScalarView.m_ErrorHandler.handleException(ex);
				}
				return 0;
			}
		}

		public override IElement Element
		{
			get
			{
				try
				{
					onPosition();
					return m_ScalarView.Element;
				}
				catch(InternalException ex)
				{
					m_ScalarView.m_ErrorHandler.handleException(ex);
				}
				return null;
			}
		}

		public override String String
		{
			get
			{
				try
				{
					onPosition();
					return m_ScalarView.String;
				}
				catch(InternalException ex)
				{
					m_ScalarView.m_ErrorHandler.handleException(ex);
				}
				return null;
			}
		}

		public override String ToString()
		{
			return m_ScalarView.ToString();
		}

		internal override void parentClosed()
		{
			if(m_OwnsScalarView)
			{
				m_ScalarView.internalClose();
			}
		}

		internal override void setOutOfDate(int dataVersion)
		{
			if(m_OwnsScalarView)
			{
				m_ScalarView.onChanged(dataVersion);
			}
		}

		/// <summary>
		/// There is no position to index in a scalar, so any key is reported as invalid use.
		/// </summary>
		public override IElement this[int key]
		{
			get
			{
				m_Parent.m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "This is a scalar iterator, no position available.");
				return null;
			}
		}
	}
}

/*
 * Records pairing a key with a value for mock data. tuple holds element numbers and orders them
 * lexicographically, and each subclass adds a double, int, element or string value that it writes
 * into a Valuerecord. clone builds a reduced copy for filters through the virtual createNewMe, so
 * the copy keeps its subclass and value.
 */
using System;
using System.Resources;
using log4net;
using rapi4net.RAPI;

namespace Bravoza.core.tests
{
	class tuple : IComparable<tuple>
	{
		internal tuple(params int[] elements)
		{
			m_dim = elements.Length;
			// When an array is passed, it is stored by reference, so later changes to it change
			// the key.
			m_elems = elements;
		}

		internal int m_dim;

		internal int[] m_elems;

		protected tuple(int nDimension)
		{
			m_dim = nDimension;
			m_elems = new int[nDimension];
		}

		/// <summary>
		/// Lexicographic on element numbers: (1,5) &lt; (2,0) and (1,5) &gt; (1,4). Keys of
		/// different lengths throw, so one sorted list must hold a single dimension.
		/// </summary>
		public int CompareTo(tuple other)
		{
			if(other.m_dim != m_dim)
			{
				throw new Exception("wrong dimension");
			}
			for(int i=0;i<m_dim;i++)
			{
				if(m_elems[i] < other.m_elems[i])
					return -1;
				if(m_elems[i] > other.m_elems[i])
					return 1;
			}
			return 0;
		}

		/// <summary>
		/// A plain tuple has no value to report.
		/// </summary>
		internal virtual void setValue(Valuerecord val)
		{
			throw new Exception("unexpected type");
		}

		/// <summary>
		/// Fixed filter entries must equal the key at that position; free entries must be in that
		/// position's set and are copied in order. For example, key (3,7,9) with filter
		/// {Free,7,Free} and sets holding 3 and 9 gives (3,9). newDimension must equal the free
		/// count.
		/// </summary>
		internal tuple clone(int newDimension,int[] elements,MockSet[] sets)
		{
			tuple t = createNewMe(newDimension);
			int j = 0;
			for(int i = 0;i < m_dim;i++)
			{
				if(elements[i] != BaseElement.FreeElement)
				{
					if(elements[i] != m_elems[i])
					{
						return null;
					}
				}
				else
				{
					if(sets[i].m_Elements.Contains(m_elems[i]))
					{
						t.m_elems[j] = m_elems[i];
						++j;
					}
					else
					{
						return null;
					}
				}
			}
			return t;
		}

		internal virtual tuple createNewMe(int newDimension)
		{
			return new tuple(newDimension);
		}
	}

	sealed class doubletuple : tuple
	{
		internal double m_value;

		/// <summary>
		/// Used by createNewMe to build a copy of the given dimension carrying this value.
		/// </summary>
		doubletuple(double value,int newDimension) : base (newDimension)
		{
			m_value = value;
		}
	
		internal doubletuple(double val,params int[] elements) : base(elements)
		{
			m_value = val;
		}
		internal override void setValue(Valuerecord val)
		{
			val.type = Value.VALTYPE_DOUBLE;
			val.dval = m_value;
		}

		internal override tuple createNewMe(int newDimension)
		{
			return new doubletuple(m_value,newDimension);
		}
	}
	class inttuple : tuple
	{
		internal int m_value;

		protected inttuple(int value,int newDimension) : base(newDimension)
		{
			m_value = value;
		}
	
		internal inttuple(int val,params int[] elements) : base(elements)
		{
			m_value = val;
		}

		internal override void setValue(Valuerecord val)
		{
			val.type = Value.VALTYPE_INT;
			val.ival = m_value;
		}

		internal override tuple createNewMe(int newDimension)
		{
			return new inttuple(m_value,newDimension);
		}
	}

	/// <summary>
	/// Stores an int like inttuple but reports the element value type.
	/// </summary>
	sealed class elementtuple : inttuple
	{
		elementtuple(int value,int newDimension) : base(value,newDimension)
		{
		}

		internal elementtuple(int val,params int[] elements) : base(val,elements)
		{
		}
		internal override void setValue(Valuerecord val)
		{
			val.type = Value.VALTYPE_ELEM;
			val.ival = m_value;
		}

		internal override tuple createNewMe(int newDimension)
		{
			return new elementtuple(m_value,newDimension);
		}
	}

	sealed class stringtuple : tuple
	{
		internal string m_value;

		stringtuple(string value,int newDimension):base (newDimension)
		{
			m_value = value;
		}

		internal stringtuple(string val,params int[] elements) : base(elements)
		{
			m_value = val;
		}

		internal override void setValue(Valuerecord val)
		{
			val.type = Value.VALTYPE_STRING;
			val.sval = m_value;
		}

		internal override tuple createNewMe(int newDimension)
		{
			return new stringtuple(m_value,newDimension);
		}
	}
}

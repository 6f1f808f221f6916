/*
 * Base of the fixed-capacity blocks that cache a run of tuples, stored flat with Dimension ints
 * per tuple, and find a tuple among them by binary search. Stored tuples must be in ascending
 * lexicographic order for search to work; m_SequenceNr tags the block with the number the subclass
 * update receives.
 */
using System;
using System.Reflection;

using log4net;

namespace Bravoza.core
{
    internal abstract class DataBlockBase
	{
        static protected readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static protected readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Negative results of search: the sought tuple sorts before the first stored one, or after
        /// the last.
        /// </summary>
        internal const int TUPLE_BEFORE = -2;
        internal const int TUPLE_AFTER = -1;

		internal Int32 m_SequenceNr;

		protected Int32 m_Dimension;
		protected Int32 m_Capacity;
		protected Int32 m_Size;
        internal int[] m_Tuples;

		internal DataBlockBase(int Capacity , int dim)
		{
			m_Dimension = dim;
			m_Capacity= Capacity;
			m_Tuples= new int[Capacity * dim];
		}

        internal virtual void dtor()
        {
            m_Tuples = null;
        }

        internal int getCapacity()
        {
            return m_Capacity;
        }

        internal int getSize()
		{
			return m_Size;
		}

        internal int getTuplePos(int position)
		{
			return position * m_Dimension;
		}

		internal int search(int[] elementtuple)
		{
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("search {0}", elementtuple);
            }

            int dif = tupDif(0, elementtuple);
			if (dif == 0)
			{
				return 0;
			}
			else if (dif > 0)
			{
				return TUPLE_BEFORE; 
			}
			else 
			{
				int upper = m_Size - 1;
				dif = tupDif(upper, elementtuple);
				if (dif == 0)
				{
					return upper;
				}
				else if (dif < 0)
				{
					return TUPLE_AFTER;
				}
				else
				{
					return searchPart(0, upper, elementtuple);
				}
			}
		}

		/// <summary>
		/// Bisection that keeps the tuple at startpos below and at endpos above the sought one;
		/// once they are adjacent it returns endpos, the first larger position, not a match. E.g.
		/// tuples 2, 5, 9 and sought 6: middle (0+2+1)/2=1 holds 5, so it recurses to (1,2) and
		/// returns 2.
		/// </summary>
		private int searchPart(int startpos, int endpos, int[] tupsought)
		{
		    if (endpos == 1 + startpos)
			{
				return endpos;
			}
			else
			{
				int middenpos = ((startpos + endpos + 1) / 2);
				int dif = tupDif(middenpos, tupsought);
				if (dif == 0)
				{
					return middenpos;
				}
				else if (dif > 0)
				{
					return searchPart(startpos, middenpos, tupsought);
				}
				else
				{
					return searchPart(middenpos, endpos, tupsought);
				}
			}
		}

		/// <summary>
		/// Lexicographic compare giving the difference of the first unequal component, positive
		/// when the stored tuple is larger and 0 when all match.
		/// </summary>
		private int tupDif(int position, int[] tupsought)
		{
			int pos = position * m_Dimension;
			for (int i = 0; i < m_Dimension; i++)
			{
				if (m_Tuples[pos + i]!=tupsought[i])
				{
					return m_Tuples[pos + i] - tupsought[i];
				}
			}
			return 0;			
		}
	}
}

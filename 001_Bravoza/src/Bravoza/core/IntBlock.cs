/*
 * A data block holding one int value per tuple position, filled wholesale by update.
 */
using System;

using log4net;

namespace Bravoza.core
{
    sealed internal class IntBlock : DataBlockBase
	{
		private int[] m_Values;

		internal IntBlock(int Capacity, int dim): base(Capacity, dim)
		{
		    if (tracer.IsDebugEnabled)
            {
                tracer.Debug("ctor");
            }
            m_Values= new int[Capacity];
		}

        internal override void dtor()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("dtor");
            }
            m_Values = null;
            base.dtor();
        }

		internal int getValue(int position)
		{
			return m_Values[position];
		}

		/// <summary>
		/// Both arrays are copied from index 0 into the preallocated storage and must fit Capacity
		/// * dim tuple ints and Capacity values, or CopyTo throws.
		/// </summary>
		internal void update(int[] tuples, int[] values, int newSequenceNr)
		{
			m_Size= values.Length;
			tuples.CopyTo(m_Tuples,0);
			values.CopyTo(m_Values,0);
			m_SequenceNr= newSequenceNr;
		}
	}
}

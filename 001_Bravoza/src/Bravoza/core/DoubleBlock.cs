/*
 * A data block whose value for each tuple position is a double; update overwrites its contents in
 * one step.
 */
using System;

using log4net;

namespace Bravoza.core
{
    sealed internal class DoubleBlock : DataBlockBase
	{
		private double[] m_Values;

		internal DoubleBlock(int Capacity, int dim): base(Capacity, dim)
		{
		    if (tracer.IsDebugEnabled)
            {
                tracer.Debug("ctor");
            }
            m_Values= new double[Capacity];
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

        internal double getValue(int position)
		{
			return m_Values[position];
		}

		/// <summary>
		/// The value count becomes the size; CopyTo throws if tuples is longer than Capacity * dim
		/// or values longer than Capacity, and slots past the new size keep their old data.
		/// </summary>
		internal void update(int[] tuples, double[] values, int newSequenceNr)
		{
			m_Size= values.Length;
			tuples.CopyTo(m_Tuples,0);
			values.CopyTo(m_Values,0);
			m_SequenceNr= newSequenceNr;
		}
	}
}

 #region --- Using directives --- 
 using System; 
#endregion 

using Bravoza;

namespace Bravoza
{
	

	/**
	 * Tuple is an array of ints and strings that is used to
	 * label data arrays. Tuples are created using
	 * Tuple(): <BR>
	 * <BR>
	 *   Bravoza.Tuple tup=new Tuple("scrap",11,"machine_4");<BR>
	 * <BR>
	 * All tuples used to label a particular data object should
	 * have the same number of components, as well as have the
	 * same types. <BR>
	 * <BR>
	 * Internally, ints and Strings are extended with an int identifying
	 * the type of each component.
	 */
	public class Tuple
	{
        /// <summary>
        /// Type tags stored in each component: 0 for string, 1 for int.
        /// </summary>
        internal const int strlabel = 0;
        internal const int intlabel = 1;

		/// <summary>
		/// One component: m_type says whether m_s or m_i holds the value; the other field keeps its
		/// default.
		/// </summary>
		internal class TupleArg
		{
            internal int m_type;
            internal String m_s;
            internal int m_i;
            
            internal TupleArg(String label)
			{
                m_type = Tuple.strlabel;
		        m_s = label;
			}

            internal TupleArg(int label)
			{
				m_type = Tuple.intlabel;
				m_i = label;
			}
			
			public override String ToString()
			{
				if(m_type == strlabel)
				{
				    // Strings are quoted and ints are not, so 'machine_4' and 11 read apart.
				    return "'"+m_s+"'";
				}
				else
				{
				    return m_i.ToString();
				}
		    }
		}
		
		/**
		 * Constructor a tuple of variable length, with <BR>
		 * variable data type at call time. <BR>
		 * <BR>
		 * See also toString.
		 * 
		 * @exception Exception If args is other than int or String.
		 */
        internal TupleArg[] m_Args;
		
		/// <summary>
		/// Only int and String are accepted; anything else, boxed longs included, throws
		/// BravozaInvalidUseException. A null element is neither type and throws too. With no
		/// arguments the tuple is empty.
		/// </summary>
		public Tuple(params Object[] args)
		{
		    m_Args = new TupleArg[args.Length];
		    for(int i=0 ; i<args.Length ; i++)
		    {
				if(args[i] is int)
				{
					m_Args[i] = new TupleArg((int)args[i]);
				}
				else if(args[i] is String)
				{			
					m_Args[i] = new TupleArg((String)args[i]);
				}
				else
				{
				    throw new BravozaInvalidUseException("Tuple can only be made with ints or Strings");
				}
			}
		}

		/**
         * Provide a user readable representation of the tuple.
         * 
         * @return String describing tuple.
         */
		public override String ToString()
		{
			// ("scrap",11) prints as ('scrap',11); an empty tuple prints as ().
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			buf.Append("(");
			bool first = true;
			foreach( TupleArg x in m_Args)
			{
				if(first)
				{
					first = false;
				}
				else
				{
					buf.Append(",");
				}
				buf.Append(x.ToString());
			}
			buf.Append(")");
			return buf.ToString();
		}
	}
}

using System.Reflection;

using log4net;

using armi4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
  ///<summary>
  ///Multi-dimensional iterator integer values.
  ///</summary>
  internal sealed class IntIterator : MultiDimIterator
  {
    private static readonly ILog tracer = LogManager.GetLogger("trace."+MethodBase.GetCurrentMethod()?.DeclaringType);

    ///<summary>
    ///Default contsructor will go over all data in data cube.
    ///</summary>
    internal IntIterator(MultiDimView parent)
      : base(parent)
    {
    }

    ///<summary>
    ///Constructor that takes a Filter and dimension.
    ///</summary>
    internal IntIterator(Filter filter, int dimension, MultiDimView parent)
      : base(parent, filter, dimension)
    {
    }

    ///<summary>
    /// Returns the current value of a integer parameter.
    ///</summary>
    public override int Int
    {
      get
      {
        if(tracer.IsDebugEnabled)
          tracer.DebugFormat("{0}: asInt()",m_Parent.m_LogName);
        try
        {
          onPosition();
          // onPosition runs first, so the current block and position are valid before the cast to
          // IntBlock.
          return ((IntBlock)m_CurrentBlock).getValue(m_CurrentPosition);
        }
        catch(InternalException e)
        {
          m_ErrorHandler.handleException(e);
        }
        return 0;//unreachable
      }
    }

    // prints the iterator value as a string.
    internal override string valueToString()
    {
      // Reads without calling onPosition, so the caller must ensure the iterator is on a valid
      // element.
      return ((IntBlock)m_CurrentBlock).getValue(m_CurrentPosition).ToString();
    }
  }
}

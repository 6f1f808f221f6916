using System;
using System.Reflection;

using log4net;

using armi4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
  ///<summary>
  ///Scalar integer parameter
  ///</summary>
  internal sealed class IntScalar : BaseScalar
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly ILog tracer = LogManager.GetLogger("trace."+MethodBase.GetCurrentMethod()?.DeclaringType);

    public IntScalar(rapi4net.RAPI.IData wrapped, Session session, string name)
      : base(wrapped, session, name)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: ctor", name);
    }

    public override string ToString()
    {
      // Reading Int may fetch the value from the engine.
      return Name + ": " + Int.ToString();
    }

    ///<summary>
    /// Give this parameter its default value.
    ///</summary>
    public override void empty()
    {
      if (logger.IsInfoEnabled) {
        logger.InfoFormat("{0}: empty()",m_Name);
      }
      // Emptying goes through setValue, so the read-only check and change handling also apply.
      setValue(m_Default.ival);
    }

    ///<summary>
    /// Returns the value type (either vtInteger or vtDouble) of this scalar parameter
    /// as a ValueType.
    ///</summary>
    public override ValueType ValueType
    {
      get
      {
        if (tracer.IsDebugEnabled)
          tracer.DebugFormat("{0}: get_valueType()",m_Name);
        return Bravoza.ValueType.vtInteger;
      }
    }

    ///<summary>
    /// Sets the value of this integer parameter. 
    ///</summary>
    public override void setValue(int value)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: setValue({1})",m_Name, value);
      try {
        errorIfReadOnly();
        // A negative m_Card means no value is known yet, so the first write is always sent even if
        // it equals the cached value. After that, writing the same value again does nothing.
        if(m_Card < 0 || m_Value.ival != value)
        {
          // Cardinality is 0 when the value equals the default and 1 otherwise. For example, with
          // default 0, setting 7 gives 1 and setting 0 gives 0.
          m_Card = value == m_Default.ival ? 0 : 1;
          m_Value.ival = value;
          handleNewValue();
        }
      }
      catch(InternalException e) {
        m_ErrorHandler.handleException(e);
      }
    }

    ///<summary>
    /// Gets/Sets the value of this integer parameter. 
    ///</summary>
    public override int Int
    {
      get
      {
        if (tracer.IsDebugEnabled)
          tracer.DebugFormat("{0}: get_Int",m_Name);
        try
        {
          retrieveValue();
          return m_Value.ival;
        }
        catch(InternalException e) {
          m_ErrorHandler.handleException(e);
          return 0; // not reached.
        }
      }
      set
      {
        if (tracer.IsDebugEnabled)
          tracer.DebugFormat("{0}: set_Int",m_Name);
        setValue(value);
      }
    }
  }
} // namespace Bravoza.core

using System.Reflection;

using log4net;

using armi4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
  ///<summary>
  /// Scalar element parameter also known as an index.
  ///</summary>
  internal sealed class IntElementScalar : ElementScalar
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly ILog tracer = LogManager.GetLogger("trace."+MethodBase.GetCurrentMethod()?.DeclaringType);

    public IntElementScalar(rapi4net.RAPI.IData wrapped, Session session, string name, BaseSet range)
      : base(wrapped, session, name, range)
    {
      // One reusable value object, exposed read-only through m_ValueWrapper.
      m_ElementValue = new IntElement(m_Range, true);
      m_ValueWrapper = new ConstElement(m_Session, m_ElementValue);
    }

    public override IElement createElementValue()
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: createElementValue", m_Name);
      return new IntElement(m_Range);
    }

    ///<summary>
    /// Gets the value of an integer element parameter. Returns 0 if its value is not in the range.
    ///</summary>
    public override int Int
    {
      get
      {
        if (tracer.IsDebugEnabled)
          tracer.DebugFormat("{0}: get_Int", m_Name);
        try
        {
          retrieveValue();
          // Reads the label from the value that retrieveValue has just refreshed.
          return m_ElementValue.IntLabel;
        }
        catch (InternalException e)
        {
          m_ErrorHandler.handleException(e);
          return 0; // not reached.
        }
      }
      set
      {
        setValue(value);
      }
    }

    ///<summary>
    /// Assigns an integer value to this element parameter.
    ///</summary>
    public override void setValue(int label)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: setValue({1})", m_Name, label);
      try
      {
        errorIfReadOnly();

        // Converting the label first means an invalid label throws before any element number is
        // sent.
        m_ElementValue.internalSetLabel(label);
        setElementNr(m_ElementValue.ElementNr);
      }
      catch (InternalException e)
      {
        m_ErrorHandler.handleException(e);
      }
    }

    internal override string valuetype() { return "integer element"; }
  }
} // namespace Bravoza.core

using System.Reflection;

using log4net;

using armi4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
  ///<summary>
  /// Scalar element parameter data-cube.
  ///</summary>
  internal class IntElementScalarDataView : ElementScalarDataView
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly ILog tracer = LogManager.GetLogger("trace."+MethodBase.GetCurrentMethod().DeclaringType.FullName);

    internal IntElementScalarDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin mda, Filter filter)
      : base(wrapped, mda, filter)
    {
      m_ElementValue = new IntElement(m_Range, true);
      m_ValueWrapper = new ConstElement(m_Admin.Session, m_ElementValue);
    }

    public override IElement createElementValue()
    {
      tracer.DebugFormat("{0}: createElementValue()", m_LogName);
      return new IntElement(m_Range);
    }

    // Interpret value as (index) integer and find out its corresponding element.
    // If bIfElementParameterInsertElemIntoRange is true, the element IS created if non-existent.
    //
    protected override void internalSetIntValue(int value, bool bIfElementParameterInsertElemIntoRange)
    {
      tracer.DebugFormat("{0}: internalSetIntValue({1})", m_LogName, value);
      int elnr;
      if(bIfElementParameterInsertElemIntoRange)
        elnr = m_Range.internalAddLabel(value);
      else
      {
        // Without the insert flag the label must already be in the range, so no element is
        // created.
        elnr = value + IntegerElementSpace.IE_OFFSET;
        if(!m_Range.inSet(elnr))
          m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "The element '" + value + "' is not in the set '" + m_Range.Name + "'.");
      }
      internalSetElementNumber(elnr);
    }

    // Return the value as an integer. If the range is a no-index set, we can have an exception.
    protected override int internalGetIntValue()
    {
      tracer.DebugFormat("{0}: internalGetIntValue()", m_LogName);
      // Reads the cached element value with no fetch. The range type decides whether IntLabel can
      // throw.
      return m_ElementValue.IntLabel;
    }

    internal override string valuetype() { return "integer element"; }
  }
} // namespace Bravoza.core

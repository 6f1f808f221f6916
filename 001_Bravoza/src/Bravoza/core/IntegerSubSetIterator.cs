using System.Collections.Generic; // List<>
using System.Reflection;

using log4net;

namespace Bravoza.core
{
  ///<summary>
  ///Iterator on a subset of integers.
  ///</summary>
  internal sealed class IntegerSubSetIterator : BaseSubSetIterator
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Uses ?. on the declaring type. The other class in this set of files uses FullName.
    /// </summary>
    private static readonly ILog tracer = LogManager.GetLogger("trace."+MethodBase.GetCurrentMethod()?.DeclaringType);

    internal IntegerSubSetIterator(List<int> elements, BaseSet parent, ErrorHandler errorHandler)
      : base(elements, parent, errorHandler)
    {
      // The iterator reuses one element object for the current position and hands callers a
      // ConstElement wrapper around it.
      m_Element        = new IntElement( parent, true );
      m_ElementWrapper = new ConstElement( m_Parent.Session, m_Element );
    }

    ///<summary>
    /// Sets the current position of the iterator to a certain label.
    /// Throws an InternalException for an unkown label.
    ///</summary>
    public override bool lowerBoundLabel(int label)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: lowerBoundLabel({1})", m_Parent.m_Name, label);
      // Labels use the same offset mapping as IntegerSubSet, 1073741822.
      return searchElnr(label + IntegerElementSpace.IE_OFFSET);
    }

    ///<summary>
    /// Sets the current position of the iterator to a certain label.
    /// Throws an InternalException unless the set associated with the iterator is a set of characters.
    ///</summary>
    public override bool lowerBoundLabel(string label)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: lowerBoundLabel({1})", m_Parent.m_Name, label);
      m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Iterator on integer set.");
      // directError throws, so this return is never reached.
      return false; // not used
    }
  }
}

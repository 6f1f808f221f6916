/*
 * Forwards flush completions for a label root set to its shared element array and ignores element
 * data, since the set's members come from the element space's labels.
 */
namespace Bravoza.core
{
  using armi4net;
  using rapi4net.RAPI;

  internal class LabelRootSetCallBack
    : DataCallBackSkeleton
  {
    protected SharedElementArray m_Shared = null;
    
    public LabelRootSetCallBack( SharedElementArray sharedElementArray )
    {
      m_Shared = sharedElementArray;
    }
    
    internal void dtor()
    {
      m_Shared = null;
    }
    
   public override void flushComplete( int requestNr, Status status )
    {
      m_Shared.flushComplete( requestNr, status);
    }

    public override void onData( int requestNr, int offset, int[] elements, Status status )
    {
      // do nothing
    }
  }
}

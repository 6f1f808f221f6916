/*
 * Receives element-space callbacks from the remote layer and forwards label batches and newly
 * assigned element numbers to the shared LabelElementSpaceData, which does the request checks
 * under its lock.
 */
namespace Bravoza.core
{
  internal sealed class LabelElementSpaceCallBack
    : rapi4net.RAPI.ElementSpaceCallBackSkeleton
  {
    private LabelElementSpaceData m_Shared = null;

    internal LabelElementSpaceCallBack( LabelElementSpaceData shared )
    {
      m_Shared = shared;
    }
    
    internal void dtor()
    {
      m_Shared = null;
    }

    public override void onElementNames( int requestNr, int totalLength, int offset, string[] names, rapi4net.RAPI.Status status )
    {
      m_Shared.onElementNames( requestNr, totalLength, offset, names, status );
    }
    
    public override void newElementNumbers ( int requestNr, int[] nrs, rapi4net.RAPI.Status status )
    {
      m_Shared.newElementNumbers( requestNr, nrs, status );
    }
  }
}

/*
 * Enumerates four job event kinds, TimeOut through Finished, valued 0 to 3.
 */
namespace com.bravoza.pro.api
{
    public enum InteractiveJobEvent
    {
        TimeOut = 0,
        Error = 1,
        ProcedureCall = 2,
        Finished = 3
    }
}

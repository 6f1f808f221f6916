/*
 * Numbers four request methods with distinct powers of two, 1 through 8.
 */
namespace com.bravoza.pro.api.impl
{
    internal enum RequestMethodId
    {
        SEND_DATA = 1,
        RUN_PROCEDURE = 2,
        SEND_ACK = 4,
        STOP_EXECUTION = 8
    }
}

/*
 * Operating states; UNKNOWN is first, so an unset STATUS reads as UNKNOWN.
 */
namespace CoreNet.Common
{
    public enum STATUS
    {
        UNKNOWN,
        IDLE,
        ACTIVE,
        PAUSED,
        FAULT
    }
}

/*
 * Fault codes a component can report; NONE is first and so the default value.
 */
namespace CoreNet.Common
{
    public enum FAULTS
    {
        NONE,
        PRINT_DEFECT,
        LOW_INK,
        CONFIG_FAULT,
        VISION_NOT_READY
    }
}

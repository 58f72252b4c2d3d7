/*
 * Shift-code image object properties: a format string and a point size.
 */
namespace CoreNet.ImageGen
{
    public interface IShiftCode : IimagesBase
    {
        string format 
        { 
            get; 
            set;
        }

        int pt_Size 
        { 
            get; 
            set;
        }
    }
}

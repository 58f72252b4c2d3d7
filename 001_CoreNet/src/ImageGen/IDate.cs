/*
 * Date image object properties on top of IimagesBase: a format string, an integer offset and a
 * point size.
 */
namespace CoreNet.ImageGen
{
    public interface IDate : IimagesBase
    {
        string format
        {
            get;
            set;
        }
        int offset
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

/*
 * Plain holder for one CMYK colour, one byte per channel.
 */
namespace CoreNet.Common
{
    public class CmykColor
    {
        public byte Key = 0;
        public byte Cyan = 0;
        public byte Magenta = 0;
        public byte Yellow = 0;
    }
}

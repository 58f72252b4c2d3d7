/*
 * Plain holder for one RGB colour, one byte per channel.
 */
namespace CoreNet.Common
{
    public class RgbColor
    {
        public byte Red = 0;
        public byte Green = 0;
        public byte Blue = 0;
    }
}

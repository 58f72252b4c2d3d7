/*
 * Plain data holder pairing a color string with a byte mask and shift.
 */
namespace CoreNet.ImageGen
{
    public class Color2Byte
    {
        public string  Color;
        public byte     mask;
        public byte     shift;   
    }
}

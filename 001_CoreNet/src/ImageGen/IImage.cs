/*
 * Image-file object properties: a path plus width and height kept as strings.
 */
using System.ComponentModel;

namespace CoreNet.ImageGen
{
    public interface IImage : IimagesBase
    {
        string image_Path
        {
            get;
            set;
        }

        /// <summary>
        /// Tagged with DoubleConverter though typed string, so code that needs a number must still
        /// parse the text.
        /// </summary>
        [TypeConverter(typeof(System.ComponentModel.DoubleConverter))]
        string image_Width
        {
            get;
            set;
        }

        [TypeConverter(typeof(System.ComponentModel.DoubleConverter))]
        string image_Height
        {
            get;
            set;
        }
    }
}

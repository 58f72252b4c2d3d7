/*
 * Settable properties of a barcode image object on top of IimagesBase: a type string, the value to
 * encode, a point size, a text flag, an option number and a primary field.
 */
using System;

namespace CoreNet.ImageGen
{
    public interface IBarcode : IimagesBase
    {
        string type 
        { 
            get; 
            set; 
        }

        string barcode_Value
        {
            get;
            set;
        }

        int pt_Size
        {
            get;
            set;
        }
        bool text_On
        {
            get;
            set;
        }

        /// <summary>
        /// Redeclares the base y_Height with the same type, hiding it; one public property in an
        /// implementing class satisfies both.
        /// </summary>
        double y_Height
        {
            get;
            set;
        }
        
        int Option_1 
        {
            get;
            set;
        }

        String Primary //primary field in image objects
        {
            get; 
            set;
        }
    }
}

/*
 * Shape image object properties; SHAPES has only Rect, which is therefore the default Type.
 */
using System;

namespace CoreNet.ImageGen
{
    public enum SHAPES
    {
        Rect
    }

    public interface IShape : IimagesBase
    {
        //Generic properties
        double scale 
        { 
            get; 
            set; 
        }

        String Width 
        { 
            get; 
            set;
        }

        String Height 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Distinct from the lower-case type string below; C# tells the two members apart only by
        /// case.
        /// </summary>
        SHAPES Type 
        { 
            get; 
            set;
        }

        bool[,] Fill 
        { 
            get; 
            set;
        }

        string type 
        { 
            get; 
            set;
        }
    }
}

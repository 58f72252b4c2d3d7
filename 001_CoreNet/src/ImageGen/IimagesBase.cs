/*
 * Fields shared by every image object interface here: a byte named variable, size, position,
 * rotation, name, background and foreground colors and a color map.
 */
using System;

using JasmineWrapper;

namespace CoreNet.ImageGen
{
    public interface IimagesBase
    {
        //Generic properties
        byte variable 
        { 
            get; 
            set; 
        }
        
        double x_Width 
        { 
            get; 
            set; 
        }
        
        double y_Height 
        { 
            get; 
            set;
        }

        /// <summary>
        /// Positions are strings while sizes are doubles, so positions must be parsed before any
        /// arithmetic.
        /// </summary>
        string x_Position 
        { 
            get; 
            set; 
        }

        string y_Position 
        {
            get; 
            set; 
        }
        double Rotation 
        { 
            get; 
            set; 
        }
        
        string Name 
        { 
            get; 
            set;
        }

        Int64 background 
        { 
            get; 
            set;
        }
        
        Int64 color 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// An array, so it may be null or empty; check both before indexing.
        /// </summary>
        Color2ByteMap[] colormap 
        { 
            get; 
            set; 
        }
    }
}

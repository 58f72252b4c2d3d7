/*
 * Nozzle-pattern image object properties: width, nozzle count, rows, resolution, color and a
 * two-dimensional bool fill grid.
 */
using System;

namespace CoreNet.ImageGen
{
    public interface INozzlePattern : IimagesBase
    {
        //Generic properties
        double Width 
        { 
            get; 
            set; 
        }

        uint Count //total number of nozzles
        {
            get; 
            set;
        }

        uint Rows //total number of rows
        {
            get; 
            set;
        }

        uint Resolution
        {
            get; 
            set; 
        }

        /// <summary>
        /// Same name and type as the base color, so it hides that member and one implementing
        /// property covers both.
        /// </summary>
        Int64 color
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

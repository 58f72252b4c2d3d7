/*
 * Overlap-alignment pattern properties: a double width and height, unsigned line count, overlap,
 * thickness, width, swath count and resolution, plus a type string.
 */
namespace CoreNet.ImageGen
{
   public interface IOverlapAlignPattern : IimagesBase
    {
        double Width 
        { 
            get; 
            set;
        }

        double Height 
        { 
            get; 
            set; 
        }
        /// <summary>
        /// These counts and sizes are unsigned, so they cannot hold negatives; a negative int cast
        /// in wraps to a large value.
        /// </summary>
        uint lineCount 
        { 
            get; 
            set; 
        }

        uint lineOverlap 
        { 
            get; 
            set; 
        }

        uint lineThickness 
        { 
            get; 
            set;
        }

        uint lineWidth 
        { 
            get; 
            set; 
        }
        uint Swaths 
        { 
            get; 
            set;
        }

        uint Resolution 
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

/*
 * Text image object properties: scale, message, font, separate horizontal and vertical point
 * sizes, writing direction and bold, italic and underscore flags.
 */
namespace CoreNet.ImageGen
{
    public interface IText : IimagesBase
    {
        double scale 
        { 
            get; 
            set; 
        }

        string message 
        { 
            get; 
            set; 
        }
        
        string font_Type 
        { 
            get; 
            set;
        }

        /// <summary>
        /// Point size is split into x and y members, so the two axes can take different values.
        /// </summary>
        int pt_Size_x 
        { 
            get; 
            set; 
        }

        int pt_Size_y 
        { 
            get; 
            set;
        }

        bool Insert_Text_Left_To_Right 
        { 
            get; 
            set; 
        }

        bool bold_On 
        { 
            get; 
            set; 
        }

        bool italic_On 
        { 
            get; 
            set; 
        }

        bool underscore_On 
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

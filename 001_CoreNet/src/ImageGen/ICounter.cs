/*
 * Counter image object properties: start, repeat, increment, digit count and color.
 */
namespace CoreNet.ImageGen
{
   public interface ICounter : IimagesBase
    {
        double start
        {
            get;
            set;
        }


        double repeat
        {
            get;
            set;
        }


        double increment_Value_By
        {
            get;
            set;
        }

        int total_Digits
        {
            get;
            set;
        }

        /// <summary>
        /// Hides the Int64 color of IimagesBase with an int, so an implementer must supply one of
        /// the two by explicit interface implementation.
        /// </summary>
        int color
        {
            get;
            set;
        }
    }
}

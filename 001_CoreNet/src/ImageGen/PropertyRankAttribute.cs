using System;

namespace CoreNet.ImageGen
{
    /// <summary>
    /// Orders an element property among the others, lowest rank first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyRankAttribute : Attribute
    {
        public PropertyRankAttribute(double rank)
        {
            Rank = rank;
        }

        public double Rank { get; private set; }
    }
}

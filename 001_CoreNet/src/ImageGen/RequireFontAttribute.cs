using System;

namespace CoreNet.ImageGen
{
    /// <summary>
    /// Marks a string property that holds a font, to tell it apart from any other string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequireFontAttribute : Attribute
    {
    }
}

using System;

namespace CoreNet.ImageGen
{
    /// <summary>
    /// Marks an element class that can be shown as an HTML widget.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HTMLWidgetAttribute : Attribute
    {
    }
}

/*
 * A marker attribute for properties that holds no data; only its presence can matter.
 */
using System;

namespace VELVOLIO.AlviRia.DataAnnotations
{
    /// <summary>
    /// Custom SortableAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SortableAttribute : System.Attribute
    {
        public SortableAttribute()
        {
        }        
    }
}

using System;

namespace Calvalin.BelroVex.Common.ApiDataModel
{
    /// <summary>
    /// Marks a response property that the response check skips, such as a value derived from
    /// other properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreValidationAttribute : Attribute
    {
    }
}

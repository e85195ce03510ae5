using System;

namespace Expand.Attributes.Data
{
    /// <summary>
    /// Marks a persistent class that the referential check skips.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExcludeFromReferentialCheck : Attribute
    {
    }
}

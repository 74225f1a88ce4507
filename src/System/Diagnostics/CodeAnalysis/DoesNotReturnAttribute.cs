/*
 * Defines the method-only DoesNotReturn marker that C# nullable analysis reads; it carries no
 * data.
 */
using System.Diagnostics;

namespace System.Diagnostics.CodeAnalysis
{
    [DebuggerNonUserCode, ExcludeFromCodeCoverage, AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class DoesNotReturnAttribute : Attribute
    {
        public DoesNotReturnAttribute()
        {
        }
    }
}

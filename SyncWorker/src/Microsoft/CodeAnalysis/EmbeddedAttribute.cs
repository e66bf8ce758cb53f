/*
 * Empty marker attribute that the C# compiler recognizes by its full name; it is applied to
 * itself, and types marked with it are hidden from other assemblies.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace Microsoft.CodeAnalysis
{
    [Embedded]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]

    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}

/*
 * Defines internal attribute types in the namespaces where the C# compiler looks for its embedded
 * and nullable-annotation attributes. The two nullable attributes only record the byte flags
 * passed to their constructors.
 */
namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Has no members, so it serves purely as a marker.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {

        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate,
        AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Keeps the single context flag as given.
        /// </summary>
        public NullableContextAttribute(byte flag) => Flag = flag;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter
        | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// Wraps the single flag in a one-element array, so both constructors expose flags in the
        /// same array form.
        /// </summary>
        public NullableAttribute(byte flag) => NullableFlags = new byte[] { flag };
        /// <summary>
        /// Stores the caller's array reference directly.
        /// </summary>
        public NullableAttribute(byte[] flag) => NullableFlags = flag;
    }
}

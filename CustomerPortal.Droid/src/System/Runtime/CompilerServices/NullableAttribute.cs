/*
 * Declares two internal attributes in the compiler's nullable-annotation namespace, with all
 * warnings turned off for the file. NullableAttribute holds an array of flag bytes for a member,
 * parameter or return value. NullableContextAttribute holds one flag for a whole type or method.
 */
#pragma warning disable

namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(
        global::System.AttributeTargets.Class |
        global::System.AttributeTargets.Event |
        global::System.AttributeTargets.Field |
        global::System.AttributeTargets.GenericParameter |
        global::System.AttributeTargets.Parameter |
        global::System.AttributeTargets.Property |
        global::System.AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : global::System.Attribute
    {
        /// <summary>
        /// This is null when the array constructor gets null; otherwise it holds the bytes as
        /// supplied.
        /// </summary>
        public readonly byte[]? NullableFlags;

        /// <summary>Initializes the attribute with a single non-nullability value.</summary>
        public NullableAttribute(byte value)
        {
            // The single value is wrapped in a one-element array, so readers always see the array
            // form.
            NullableFlags = new byte[1] { value };
        }

        /// <summary>Initializes the attribute with the specified non-nullability values.</summary>
        public NullableAttribute(byte[]? value)
        {
            // The caller's array reference is stored without copying, so later edits to that array
            // show through here.
            NullableFlags = value;
        }
    }

    [global::System.AttributeUsage(
        global::System.AttributeTargets.Class |
        global::System.AttributeTargets.Struct |
        global::System.AttributeTargets.Interface |
        global::System.AttributeTargets.Delegate |
        global::System.AttributeTargets.Method,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableContextAttribute : global::System.Attribute
    {
        /// <summary>
        /// A single byte covers the whole class, struct, interface, delegate or method, unlike the
        /// per-element array above.
        /// </summary>
        public readonly byte Flag;

        /// <summary>Initializes the attribute with the specified non-nullability value.</summary>
        public NullableContextAttribute(byte value)
        {
            Flag = value;
        }
    }
}

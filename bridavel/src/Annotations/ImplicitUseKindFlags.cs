/*
 * Flags describing the ways a symbol counts as used implicitly: accessed, assigned or
 * instantiated.
 */
using System;

namespace bridavel.Annotations
{
    /// <summary>
    /// Specify the details of implicitly used symbol
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines 1 | 2 | 4 = 7, so instantiation without a fixed constructor signature
        /// (8) stays excluded. Enum constants may reference members declared below them.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>
        /// Only entity marked with attribute considered used
        /// </summary>
        Access = 1,
        /// <summary>
        /// Indicates implicit assignment to a member
        /// </summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// Indicates implicit instantiation of a type
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}

/*
 * Flags choosing whether the marked entity, its members, or both count as implicitly used.
 */
using System;

namespace bridavel.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, value 1, while WithMembers is 1 | 2 = 3.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members = 2,
        /// <summary>Entity marked with attribute and its members are considered used</summary>
        WithMembers = Itself | Members
    }
}

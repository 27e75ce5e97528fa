/*
 * Conditions that an assertion annotation can check a marked parameter against.
 */
namespace bridavel.Annotations
{
    /// <summary>
    /// IS_TRUE is pinned to 0, so the rest number on in order: IS_FALSE 1, IS_NULL 2, IS_NOT_NULL
    /// 3; reordering them changes these values.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true
        /// </summary>
        IS_TRUE = 0,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false
        /// </summary>
        IS_FALSE,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value
        /// </summary>
        IS_NULL,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value
        /// </summary>
        IS_NOT_NULL,
    }
}

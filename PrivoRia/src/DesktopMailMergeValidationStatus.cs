/*
 * Three validation states, numbered explicitly from zero to two.
 */
#pragma warning disable 1591

namespace PrivoRia
{
    internal enum DesktopMailMergeValidationStatus
    {
        NotValidated = 0,
        Validated = 1,
        ContainsErrors = 2
    }
}

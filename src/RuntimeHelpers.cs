namespace System.Runtime.CompilerServices;

/// <summary>
/// The compiler turns array range slices such as <c>bytes[..16]</c> into GetSubArray, which the
/// .NET Framework does not have.
/// </summary>
internal static class RuntimeHelpers
{
    public static T[] GetSubArray<T>(T[] array, Range range)
    {
        var (offset, length) = range.GetOffsetAndLength(array.Length);
        var result = new T[length];
        Array.Copy(array, offset, result, 0, length);
        return result;
    }
}

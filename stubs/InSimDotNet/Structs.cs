// Replacement for the InSimDotNet library's vector structs (not served by NuGet here).
namespace InSimDotNet
{
    /// <summary>
    /// Three floats.
    /// </summary>
    public struct Vector
    {
        public float X, Y, Z;
    }

    /// <summary>
    /// Three ints, 65536 to the metre.
    /// </summary>
    public struct Vec
    {
        public int X, Y, Z;
    }
}

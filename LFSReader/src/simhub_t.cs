/*
 * Declares a sequential struct holding a four-char car field and four brake temperatures;
 * CharSet.Unicode marshals each char as two bytes.
 */
using System.Runtime.InteropServices;

namespace LFSReader
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct simhub_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] car;
        public float brakeTempFL;
        public float brakeTempFR;
        public float brakeTempRL;
        public float brakeTempRR;
    }
}

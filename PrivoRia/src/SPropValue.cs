/*
 * Sequential native layout: a 32-bit tag, a 32-bit pad, then a 64-bit value, for 16 bytes in all.
 */
using System;
using System.Runtime.InteropServices;
#pragma warning disable 1591

namespace PrivoRia
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] 
    internal struct SPropValue
    { 
        public uint    ulPropTag;
        public uint    dwAlignPad;
        public long    Value; // IntPtr-size value in the structure union
    }
}

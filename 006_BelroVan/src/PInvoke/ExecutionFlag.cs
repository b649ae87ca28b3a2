/*
 * Bit flags combine by OR; the uint base holds the top-bit Continus.
 */
using System;

namespace BelroVan.PInvoke
{
    [Flags]
    public enum ExecutionFlag : uint
    {
        System = 0x00000001,
        Display = 0x00000002,
        Continus = 0x80000000,
    }
}

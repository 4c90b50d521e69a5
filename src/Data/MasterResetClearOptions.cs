/*
 * Bit flags, one per category, so callers can combine several with bitwise OR.
 */
using System;

namespace DalleTra.Data;

[Flags]
internal enum MasterResetClearOptions
{
    None = 0,
    Inventory = 1 << 0,
    ProductsAndServices = 1 << 1,
    Suppliers = 1 << 2
}

/*
 * Declares NT status codes and DuplicateHandle option flags as int-backed enums for native interop
 * calls.
 */
using System;


namespace VmcController.Services
{
    internal enum NT_STATUS : int
    {
        STATUS_SUCCESS = 0x00000000,
        /// <summary>
        /// unchecked lets a hex value with the high bit set convert to a negative int.
        /// </summary>
        STATUS_BUFFER_OVERFLOW = unchecked((int)0x80000005),
        STATUS_INFO_LENGTH_MISMATCH = unchecked((int)0xC0000004)
    }

    [Flags]
    internal enum DuplicateHandleOptions : int
    {
        DUPLICATE_CLOSE_SOURCE = 0x0001,
        DUPLICATE_SAME_ACCESS = 0x0002
    }
}

/*
 * Declares a callback that receives a bool, marshalled as a one-byte value when it crosses into
 * unmanaged code.
 */
using System.Runtime.InteropServices;

namespace Markers
{
    public delegate void FlagChangedHandler([MarshalAs(UnmanagedType.U1)] bool value);
}

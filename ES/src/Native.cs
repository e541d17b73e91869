using System.Runtime.InteropServices;

/// <summary>
/// A native slot holding, as a 64-bit value, the GCHandle of the managed object that a native
/// database object calls back into.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct NativeHandle
{
    public long Value;
}

/// <summary>
/// The managed object a native database object reaches through its NativeHandle.
/// </summary>
internal class DatabaseCallbacks
{
}

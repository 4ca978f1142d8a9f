// Stand-in for the maker's macOS interop library: an Objective-C object, here only the native
// pointer it wraps (no Objective-C runtime is called), and the marshaler that hands the pointer on.
using System.Runtime.InteropServices;

namespace Eltador.MacInterop.ObjectiveC;

public class Object(IntPtr handle)
{
    public IntPtr Handle { get; } = handle;

    public sealed class MarshalToNativePointer : ICustomMarshaler
    {
        private static readonly MarshalToNativePointer Instance = new();

        public static ICustomMarshaler GetInstance(string? cookie) => Instance;

        public IntPtr MarshalManagedToNative(object managedObj) => ((Object)managedObj).Handle;

        public object MarshalNativeToManaged(IntPtr pNativeData) => new Object(pNativeData);

        public void CleanUpNativeData(IntPtr pNativeData)
        {
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize() => IntPtr.Size;
    }
}

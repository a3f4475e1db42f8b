/*
 * Declares the COM interface of a Windows Script Host shortcut, used to read its full name, set
 * its target path and working directory, and save it. The Guid and TypeIdentifier attributes let
 * the runtime treat this declaration as equivalent to the interop type with the same identity.
 * Each DispId names the member that COM dispatch calls.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary{

[ComImport]
[DefaultMember("FullName")]
[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
[TypeIdentifier]
public interface IWshShortcut
{
    [DispId(0)]
    string FullName { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(0x3ed)]
    string TargetPath { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(0x3ef)]
    string WorkingDirectory { [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ef)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(0x7d1)]
    void Save();
}

}

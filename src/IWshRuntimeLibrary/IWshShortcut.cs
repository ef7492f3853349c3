/*
 * Declares a managed view of a COM shortcut object whose icon location, target path and working
 * directory are read and written as strings and which Save stores. Each member is reached through
 * IDispatch by its DispId, so those numbers, not the member order, choose what the COM object
 * runs. Warning 1591 for missing XML comments is silenced here and restored at the end.
 */
#pragma warning disable 1591

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// TypeIdentifier with the Guid gives the interface a type identity, so the runtime treats it
    /// as equivalent to other declarations carrying the same identity.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [global::System.Reflection.DefaultMemberAttribute("FullName")]
    [global::System.Runtime.InteropServices.ComImport()]
    public interface IWshShortcut
    {
        /// <summary>
        /// Getter and setter share one DispId because IDispatch tells them apart by the
        /// property-get or property-put flag; the string crosses as a BSTR both ways.
        /// </summary>
        string IconLocation
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(1003)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(1003)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        string TargetPath
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(1005)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(1005)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        string WorkingDirectory
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(1007)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(1007)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Invoked by DispId like the properties; it returns nothing, so a COM failure arrives as
        /// an exception.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(2001)]
        void Save();
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Local declaration of the scripting library's shell object, so no interop assembly ships;
    /// CoClass lets Preference create it with new. Windows only: nothing here exists without COM.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("41904400-BE18-11D3-A28B-00104BD35090")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [global::System.Runtime.InteropServices.CoClassAttribute(typeof(WshShellClass))]
    [global::System.Runtime.InteropServices.ComImport()]
    public interface WshShell
    {
        /// <summary>
        /// Returns the shortcut object for the given .lnk path; it is written only by its Save.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1002)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        object CreateShortcut([global::System.Runtime.InteropServices.InAttribute()][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string PathLink);
    }

    /// <summary>
    /// The registered shell class that new WshShell() creates.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
    [global::System.Runtime.InteropServices.ComImport()]
    public class WshShellClass
    {
    }
}

#pragma warning restore 1591

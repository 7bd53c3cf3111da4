/*
 * Declares just enough of the browser control's COM type library for managed code to call
 * IWebBrowser2.ExecWB with the print preview command and an execution option. The interfaces are
 * type-equivalence declarations ([ComImport] with [TypeIdentifier] and the library's GUIDs), so a
 * live browser object can be cast to them without a referenced interop assembly.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SHDocVw
{
    [DefaultMember("Name")]
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [ComImport()]
    [TypeIdentifier]
    public interface IWebBrowserApp : IWebBrowser
    {
        // IWebBrowser
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [DefaultMember("Name")]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [ComImport()]
    [TypeIdentifier]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        // IWebBrowser
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// DispId 0x1f6 identifies ExecWB. Both ref object arguments are marshalled as VARIANTs
        /// (UnmanagedType.Struct), so callers pass boxed values, or null where the optional input
        /// or output is not needed.
        /// </summary>
        [DispId(0x1f6), MethodImpl(MethodImplOptions.InternalCall)]
        void ExecWB([In] OLECMDID cmdID, [In] OLECMDEXECOPT cmdexecopt, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvaIn, [In, Out, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvaOut);
    }

	[TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.OLECMDEXECOPT")]
    public enum OLECMDEXECOPT
    {
        /// <summary>
        /// These values are passed as ExecWB's second argument, cmdexecopt.
        /// </summary>
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3
    }
    [Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B")]
    [ComImport()]
    [TypeIdentifier]
    public interface IWebBrowser
    {
    }

    /// <summary>
    /// The browser control's ActiveX object, reached through its IWebBrowser2 interface.
    /// </summary>
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [ComImport()]
    [TypeIdentifier]
    public interface WebBrowser : IWebBrowser2
    {
    }

    [TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.OLECMDID")]
    public enum OLECMDID
    {
        /// <summary>
        /// Only the print preview command is declared; its numeric value 7 is what reaches ExecWB
        /// as cmdID.
        /// </summary>
        OLECMDID_PRINTPREVIEW = 7
    }
}

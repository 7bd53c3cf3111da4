/*
 * Supplies an upgrade-kind enum and declares MSHTML COM interfaces with only a few members each,
 * matched to the COM types by GUID through TypeIdentifier. An event object from
 * IHTMLDocument4.CreateEventObject exposes keyCode, and its modifier flags through IHTMLEventObj2.
 * That object can then be passed by reference, with an event name, to IHTMLElement3.FireEvent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WallDesigner
{
    /// <summary>
    /// Values are implicit: Flash is 0 and Firmware is 1.
    /// </summary>
    public enum UpgradeType { Flash, Firmware };
}

#region interop
namespace mshtml
{
    /// <summary>
    /// ComImport together with TypeIdentifier lets this local interface stand in for the COM type
    /// with the same GUID, so no interop assembly has to be referenced.
    /// </summary>
    [ComImport, Guid("3050F69A-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLDocument4
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1094)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLEventObj CreateEventObject([Optional, In, MarshalAs(UnmanagedType.Struct)] ref object pvarEventObject);
    }

    [ComImport, Guid("3050F673-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLElement3
    {
        /// <summary>
        /// pvarEventObject is marshaled as a VARIANT, so the IHTMLEventObj returned by
        /// CreateEventObject can travel in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147417006)]
        bool FireEvent([In, MarshalAs(UnmanagedType.BStr)] string bstrEventName, [Optional, In, MarshalAs(UnmanagedType.Struct)] ref object pvarEventObject);
    }

    [ComImport, Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLEventObj
    {
        [DispId(1011)]
        int keyCode { [MethodImpl(MethodImplOptions.InternalCall), DispId(1011)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1011)] [param: In] set; }
    }

    /// <summary>
    /// The modifier flags sit on a second interface with its own GUID, so the same event object is
    /// cast to IHTMLEventObj2 to reach them.
    /// </summary>
    [ComImport, Guid("3050F48B-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLEventObj2
    {
        [DispId(1002)]
        bool altKey { [MethodImpl(MethodImplOptions.InternalCall), DispId(1002)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1002)] [param: In] set; }
        [DispId(1003)]
        bool ctrlKey { [MethodImpl(MethodImplOptions.InternalCall), DispId(1003)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1003)] [param: In] set; }
        [DispId(1004)]
        bool shiftKey { [MethodImpl(MethodImplOptions.InternalCall), DispId(1004)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1004)] [param: In] set; }
    }
}
#endregion

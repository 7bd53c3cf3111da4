namespace UPNPLib
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;


  /// <summary>
  /// Only the members actually called are declared; the GUID must match the COM interface exactly
  /// or the cast from a device object fails.
  /// </summary>
  [ComImport, Guid("E7772804-3287-418E-9072-CF2B47238981"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [TypeIdentifier]
  public interface IUPnPDeviceDocumentAccess
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetDocumentURL();
  }


  [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), TypeIdentifier]
  [Guid("415A984A-88B3-49F3-92AF-0508BEDF0D6C")]
  public interface IUPnPDeviceFinderCallback
  {
    /// <summary>
    /// Runs on a COM thread, not the UI thread; marshal to the form before touching controls.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void DeviceAdded([In] int lFindData, [In, MarshalAs(UnmanagedType.Interface)] UPnPDevice pDevice);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void DeviceRemoved([In] int lFindData, [In, MarshalAs(UnmanagedType.BStr)] string bstrUDN);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void SearchComplete([In] int lFindData);
  }

}

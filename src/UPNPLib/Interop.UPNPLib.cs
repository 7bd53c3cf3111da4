namespace UPNPLib
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;


  /// <summary>
  /// Only the members actually called are declared; the GUID must match the COM interface exactly
  /// or the cast from a device object fails.
  /// </summary>
  [ComImport, Guid("E7772804-3287-418E-9072-CF2B47238981"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [TypeIdentifier]
  public interface IUPnPDeviceDocumentAccess
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetDocumentURL();
  }


  [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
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

  /// <summary>
  /// The system's device finder. Only the asynchronous find is declared; the vtable gap stands for
  /// FindByType, which comes first in the COM interface.
  /// </summary>
  [ComImport, Guid("ADDA3D55-6F72-4319-BFF9-18600A539B10"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [TypeIdentifier]
  public interface IUPnPDeviceFinder
  {
    void _VtblGap1_1();

    [MethodImpl(MethodImplOptions.InternalCall), DispId(1610744812)]
    int CreateAsyncFind([In, MarshalAs(UnmanagedType.BStr)] string bstrTypeURI, [In] int dwFlags, [In, MarshalAs(UnmanagedType.IUnknown)] object punkDeviceFinderCallback);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(1610744813)]
    void StartAsyncFind([In] int lFindData);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(1610744814)]
    void CancelAsyncFind([In] int lFindData);
  }

  /// <summary>
  /// new UPnPDeviceFinder() creates the system's COM class; without COM it throws.
  /// </summary>
  [ComImport, Guid("ADDA3D55-6F72-4319-BFF9-18600A539B10"), CoClass(typeof(UPnPDeviceFinderClass))]
  public interface UPnPDeviceFinder : IUPnPDeviceFinder
  {
  }

  [ComImport, Guid("E2085F28-FEB7-404A-B8E7-E659BDEAAA02"), ClassInterface(ClassInterfaceType.None)]
  public class UPnPDeviceFinderClass
  {
  }

  /// <summary>
  /// A device the finder reports. The gaps stand for the properties before UniqueDeviceName and
  /// between it and ModelName.
  /// </summary>
  [ComImport, Guid("3D44D0D1-98C9-4889-ACD1-F9D674BF2221"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [TypeIdentifier]
  public interface UPnPDevice
  {
    void _VtblGap1_5();

    [DispId(1610747814)]
    string UniqueDeviceName { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610747814)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    void _VtblGap2_5();

    [DispId(1610747820)]
    string ModelName { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610747820)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(1610747821)]
    string ModelNumber { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610747821)] [return: MarshalAs(UnmanagedType.BStr)] get; }
  }

}

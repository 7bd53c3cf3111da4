namespace WallDesigner
{
    /// <summary>
    /// Window message values the form reacts to.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Sent when a device is attached to or removed from the PC.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
    }
}

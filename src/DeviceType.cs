namespace WallDesigner
{
    /// <summary>
    /// The page gets these as numbers, so reordering the members would change what it asks for.
    /// </summary>
    public enum DeviceType
    {
        x4,
        dl8,
        fx4
    }
}

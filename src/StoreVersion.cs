namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Server versions that the provider manifest tells apart.
    /// </summary>
    internal enum StoreVersion
    {
        Ase12,
        Ase15,
        Ase16
    }
}

namespace NorriZo
{
    /// <summary>
    /// Whether an item grid lets the user edit values.
    /// </summary>
    public enum AgamaCatalogWriteMode
    {
        ReadWrite,
        ReadOnly
    }
}

namespace TouchstonePro
{
    /// <summary>
    /// Sweep resolution; LowRes is another name for LoRes.
    /// </summary>
    public enum ResolutionMode
    {
        LoRes,
        LowRes = LoRes,
        HiRes
    }
}

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Selects strict or lenient handling of TBX input.
    /// </summary>
    public enum tTbx3Mode
    {
        Strict,
        Pragmatic
    }
}

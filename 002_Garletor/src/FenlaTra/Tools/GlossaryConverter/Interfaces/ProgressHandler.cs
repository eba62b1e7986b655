/*
 * Callback taking one integer, the type of the Progress events on readers and writers.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    public delegate void ProgressHandler(int val);
}

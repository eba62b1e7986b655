/*
 * Holds one string in the settable property S, and ToString returns that string.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class StringWrapper
    {
        public StringWrapper() { }
        public StringWrapper(string s) { S = s; }
        public string S { get; set; }

        public override string ToString()
        {
            return S;
        }

    }
}

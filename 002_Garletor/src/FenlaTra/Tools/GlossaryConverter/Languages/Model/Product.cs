namespace Garletor.FenlaTra.Tools.GlossaryConverter.Languages.Model
{
    /// <summary>
    /// A product and the code it uses for a language.
    /// </summary>
    public class Product
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
}

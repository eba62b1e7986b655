namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// A file extension (without the dot) and its description, for the file dialogs.
    /// </summary>
    public class FileType
    {
        public FileType(string extension, string description)
        {
            Extension = extension;
            Description = description;
        }

        public string Extension { get; }
        public string Description { get; }
    }
}

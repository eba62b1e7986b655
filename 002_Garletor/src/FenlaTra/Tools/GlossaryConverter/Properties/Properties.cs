// The project's Properties namespace: ApplicationSettings, MultiBilingualWriter and
// SyncLanguageHandler import it, though none of them uses a type from it.
// The tests reach the internal classes (readers, writers, DuplicateHandler) as the program does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GlossaryConverter.Tests")]

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Properties
{
}

// Declarations of FenlaTra termbase server COM types (namespace Garletor.Tools.GlossaryConverter.TMO12.Interop)
// that the interfaces of this copy name but that it did not declare. A coclass is declared the way embedded interop
// types declare it: an interface carrying the Guid of its default interface and deriving from it. None is created
// with new: FenlaTraFactory creates the server's application object from its CLSID and casts it to Application.
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO12.Interop
{
    [ComImport, Guid("1B6AD00F-31D7-45BB-88E9-EE596BC81A9A"), TypeIdentifier]
    public interface Application : IApplication
    {
    }

    [ComImport, Guid("69E3442D-6C33-4276-9EA9-0390F135EF43"), TypeIdentifier]
    public interface DescriptiveFields : IDescriptiveFields
    {
    }

    [ComImport, Guid("602F4B00-405F-4623-B6AE-F9609C1E2F6E"), TypeIdentifier]
    public interface Entries : IEntries
    {
    }

    [ComImport, Guid("836B3244-78A6-4F68-B03D-B0E09687C6ED"), TypeIdentifier]
    public interface EntryIDs : IEntryIDs
    {
    }

    [ComImport, Guid("5396C387-3589-4EA6-9F34-750A270D42BA"), TypeIdentifier]
    public interface Termbase : ITermbase
    {
    }

    /// <summary>
    /// The server's interface for this and the types below is not among this copy's files, so they are bound
    /// late through IDispatch (its standard IID), which every object of the automation server answers.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Entry
    {
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ExportDefinitions
    {
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ImportDefinitions
    {
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TermbaseDefinition
    {
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TermbaseRepository
    {
    }
}

// FenlaTraServer12Interop.cs imports this namespace; no type of it is used, and it holds none.
namespace Garletor.Tools.GlossaryConverter.Interop
{
}

// Declarations of FenlaTra termbase server COM types (namespace Garletor.Tools.GlossaryConverter.TMO24.Interop)
// that the interfaces of this copy name but that it did not declare. A coclass is declared the way embedded interop
// types declare it: an interface carrying the Guid of its default interface and deriving from it. None is created
// with new: FenlaTraFactory creates the server's application object from its CLSID and casts it to Application.
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    [ComImport, Guid("C5E2A9FA-583E-40BD-9480-DE623958C177"), TypeIdentifier]
    public interface Application : IApplication
    {
    }

    [ComImport, Guid("B53E4878-DA92-4C86-A712-FB6F7DF81D3B"), TypeIdentifier]
    public interface DescriptiveFields : IDescriptiveFields
    {
    }

    [ComImport, Guid("AA7CF8D7-F582-435D-9127-220EA8AED048"), TypeIdentifier]
    public interface Entries : IEntries
    {
    }

    [ComImport, Guid("088DC42F-FD87-4127-94E2-854BF41E726D"), TypeIdentifier]
    public interface EntryIDs : IEntryIDs
    {
    }

    [ComImport, Guid("8687B8F0-4D59-4DFB-919A-CA58CFFBBA34"), TypeIdentifier]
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

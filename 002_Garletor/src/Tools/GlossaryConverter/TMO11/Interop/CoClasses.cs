// Declarations of FenlaTra termbase server COM types (namespace Garletor.Tools.GlossaryConverter.TMO11.Interop)
// that the interfaces of this copy name but that it did not declare. A coclass is declared the way embedded interop
// types declare it: an interface carrying the Guid of its default interface and deriving from it. None is created
// with new: FenlaTraFactory creates the server's application object from its CLSID and casts it to Application.
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO11.Interop
{
    [ComImport, Guid("41D951C6-8811-4FB0-81D2-4DE0FCCE7922"), TypeIdentifier]
    public interface Application : IApplication
    {
    }

    [ComImport, Guid("27E8C661-D279-4B24-9810-71AC4234F680"), TypeIdentifier]
    public interface DescriptiveFields : IDescriptiveFields
    {
    }

    [ComImport, Guid("92DEAEF6-82F3-44C4-9CC4-966FBFDEFD89"), TypeIdentifier]
    public interface Entries : IEntries
    {
    }

    [ComImport, Guid("7F79B4A5-0EAF-4869-BF2B-68D1870EFE86"), TypeIdentifier]
    public interface EntryIDs : IEntryIDs
    {
    }

    [ComImport, Guid("C7B723EE-0599-4DCC-98C8-13F87D8BD01A"), TypeIdentifier]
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

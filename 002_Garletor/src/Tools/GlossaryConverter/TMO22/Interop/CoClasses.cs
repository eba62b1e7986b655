// Declarations of FenlaTra termbase server COM types (namespace Garletor.Tools.GlossaryConverter.TMO22.Interop)
// that the interfaces of this copy name but that it did not declare. A coclass is declared the way embedded interop
// types declare it: an interface carrying the Guid of its default interface and deriving from it. None is created
// with new: FenlaTraFactory creates the server's application object from its CLSID and casts it to Application.
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
    [ComImport, Guid("C2EC98FF-B41C-4F81-A7E5-7E6F3290C978"), TypeIdentifier]
    public interface Application : IApplication
    {
    }

    [ComImport, Guid("3CC098B6-6800-4FEB-8B1F-AFF63EDA358B"), TypeIdentifier]
    public interface DescriptiveFields : IDescriptiveFields
    {
    }

    [ComImport, Guid("83560C91-5CFB-406E-902B-94412552D91F"), TypeIdentifier]
    public interface Entries : IEntries
    {
    }

    [ComImport, Guid("A2543688-DEB8-4F53-A153-A3E073E8246C"), TypeIdentifier]
    public interface EntryIDs : IEntryIDs
    {
    }

    [ComImport, Guid("09F8B04F-D0EE-4C79-B644-97031E0E1AD2"), TypeIdentifier]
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

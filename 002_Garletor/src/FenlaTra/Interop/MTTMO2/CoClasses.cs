// Declarations of FenlaTra termbase server COM types (namespace Garletor.FenlaTra.Interop.MTTMO2)
// that the interfaces of this copy name but that it did not declare. A coclass is declared the way embedded interop
// types declare it: an interface carrying the Guid of its default interface and deriving from it. None is created
// with new: FenlaTraFactory creates the server's application object from its CLSID and casts it to Application.
using System.Runtime.InteropServices;

namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [ComImport, Guid("EA16A5A6-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface Application : IApplication
    {
    }

    [ComImport, Guid("EA16A5B2-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface Entry : IEntry
    {
    }

    [ComImport, Guid("EA16A5CA-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface EntryContent : IEntryContent
    {
    }

    [ComImport, Guid("EA16A5CC-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface EntryField : IEntryField
    {
    }

    [ComImport, Guid("EA16A5CB-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface EntryFields : IEntryFields
    {
    }

    [ComImport, Guid("EA16A5B1-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface EntryIDs : IEntryIDs
    {
    }

    [ComImport, Guid("EA16A5CE-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface EntryIndex : IEntryIndex
    {
    }

    [ComImport, Guid("EA16A5CD-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface EntryIndexes : IEntryIndexes
    {
    }

    [ComImport, Guid("EA16A5C1-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface ExportDefinition : IExportDefinition
    {
    }

    [ComImport, Guid("EA16A5BF-20DA-4A61-82C8-D224AC2F4073"), TypeIdentifier]
    public interface ImportDefinition : IImportDefinition
    {
    }

    /// <summary>
    /// The server's interface for this and the types below is not among this copy's files, so they are bound
    /// late through IDispatch (its standard IID), which every object of the automation server answers.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TermbaseRepository
    {
    }

    /// <summary>
    /// This copy had no MtTaskType; the values are those of every other copy's MtTaskType.
    /// </summary>
    public enum MtTaskType
    {
        mtWizard = 1,
        mtScript,
    }
}

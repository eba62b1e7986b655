// Declarations of FenlaTra termbase server COM types (namespace Garletor.Tools.GlossaryConverter.TMO17.Interop)
// that the interfaces of this copy name but that it did not declare. A coclass is declared the way embedded interop
// types declare it: an interface carrying the Guid of its default interface and deriving from it. None is created
// with new: FenlaTraFactory creates the server's application object from its CLSID and casts it to Application.
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
    [ComImport, Guid("B8ECB73F-E125-4E2C-9E4E-4749BECEDFE7"), TypeIdentifier]
    public interface Application : IApplication
    {
    }

    [ComImport, Guid("D90DD23B-6936-490B-B0DD-34171C879C96"), TypeIdentifier]
    public interface DescriptiveFields : IDescriptiveFields
    {
    }

    [ComImport, Guid("E854A911-7369-496C-8AA6-B80B5BCFF8F4"), TypeIdentifier]
    public interface Entries : IEntries
    {
    }

    [ComImport, Guid("76DCD068-3152-4A0B-93BD-1CB86D54E684"), TypeIdentifier]
    public interface EntryIDs : IEntryIDs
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

    /// <summary>
    /// This copy had no MtTaskType; the values are those of every other copy's MtTaskType.
    /// </summary>
    public enum MtTaskType
    {
        mtWizard = 1,
        mtScript,
    }
}

// Declarations of FenlaTra termbase server COM types (namespace Garletor.FenlaTra.TMO.Interop)
// that the interfaces of this copy name but that it did not declare. A coclass is declared the way embedded interop
// types declare it: an interface carrying the Guid of its default interface and deriving from it. None is created
// with new: FenlaTraFactory creates the server's application object from its CLSID and casts it to Application.
using System.Runtime.InteropServices;

namespace Garletor.FenlaTra.TMO.Interop
{
    [ComImport, Guid("D475F5B2-F9C2-49D5-B237-708508551E04"), TypeIdentifier]
    public interface Termbase : ITermbase
    {
    }

    /// <summary>
    /// The server's interface for this and the types below is not among this copy's files, so they are bound
    /// late through IDispatch (its standard IID), which every object of the automation server answers.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DescriptiveFields
    {
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Entries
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
}

// Declaration of the version-19 FenlaTra termbase server's application object, which FenlaTraFactory probes by CLSID.
// No interface copy of that version is among the sources, so the IID of its IApplication is not known: the object is
// bound late through IDispatch (its standard IID), which is all the probe needs (create, cast, release).
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO19.Interop
{
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
    }
}

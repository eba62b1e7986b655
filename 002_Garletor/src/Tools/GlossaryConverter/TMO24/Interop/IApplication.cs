namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Root object for Tools. It is considered a collection object, holding specialized versions of Tools
    /// </summary>
    [ComImport()]
    [Guid("C5E2A9FA-583E-40BD-9480-DE623958C177")]
    [TypeIdentifier()]
    public interface IApplication
    {

        /// <summary>
        /// Collection of Termbases indicates the termbases owned by the current application. Currently there is only one Tools application, therefore Termbases contains a list of all
        /// Termbases
        /// </summary>
        [DispId(1)]
        TermbaseRepository LocalRepository
        {
            // TermbaseRepository is the coclass behind the returned interface pointer, so the
            // getter is marshalled as an interface.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}

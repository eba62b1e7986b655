namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// An Index in Tools is akin to a ‘Table’, column’ schema.
    /// An Index collection allows access to the fields within that index, including the ability to
    /// enumerate through the collection. Indexes also give access to the language of the index,
    /// as well as information defining the Index, like locale, description and creator.
    /// Often times objects can have information in addition to what is normally seen in Tools, and
    /// Descriptive Fields can retrieve (of add) that information.
    /// </summary>
    [ComImport()]
    [Guid("A52807E9-EAC7-429E-B6B9-BDA7C6440BF3")]
    [TypeIdentifier()]
    [DefaultMember("Label")]
    public interface IIndex
    {

        /// <summary>
        /// label is the name assigned to this schema in the Tools database. It is often times the name of the
        /// language of the index’s content.
        /// </summary>
        [DispId(0)]
        string Label
        {
            // As the default member, Label is returned whenever the index object is read without
            // naming a property.
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// locale represents the code that identifies the locale, as specified in ISO-639. It is used in the
        /// logic to determine the rendering language of the fields, and also to determine character
        /// case-sensitivity if case sensitive searching is used.
        /// </summary>
        [DispId(2)]
        string Locale
        {
            // The locale affects how the server renders fields and compares case, so two indexes
            // with the same label may still behave differently.
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Fields indicates the collection of fields in an Index
        /// </summary>
        [DispId(5)]
        DescriptiveFields Fields
        {
            // These are the fields that describe the index itself, separate from the per-term
            // fields in TermFields.
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// TermFields indicates the collection of fields defined for all entries in the index
        /// In the Tools Termbase management GUI these are stored on the left hand side in the Term Attributes page
        /// </summary>
        [DispId(6)]
        DescriptiveFields TermFields
        {
            // Use this collection for attributes that can appear on each term of the index, not
            // for information about the index as a whole.
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// The termbase engine of the installed FenlaTra, through the COM application object of the
    /// version FenlaTraFactory found. It keeps one local termbase open at a time: created from a
    /// definition (.xdt) or opened from its file, imported into and exported from through
    /// definition files (.xdi/.xdx) without dialogs, reorganised and closed. The members are those
    /// of the interop copies: Application.LocalRepository; the termbase collection (ITermbases:
    /// New, Add, the indexer), which the repository gives as Termbases; Termbase.Definition,
    /// ImportDefinitions, ExportDefinitions, Reorganise, Close; Add of the definition collections
    /// and ProcessImport/ProcessExport, Delete of a definition. No copy declares the repository or
    /// the termbase definition (saved with SaveAs), and the copies' interface ids differ per
    /// version, so the calls are bound late, by name, through IDispatch (Type.InvokeMember).
    /// </summary>
    public class TermbaseProxy
    {
        /// <summary>
        /// MtTaskType.mtScript: the task runs without its wizard.
        /// </summary>
        private const int MtScript = 2;

        /// <summary>
        /// Class ids of the application object, by the version number FenlaTraFactory reports.
        /// </summary>
        private static readonly Dictionary<int, string> _applicationClsids = new Dictionary<int, string>
        {
            { 24, "7D28407C-C491-4F46-ACFA-4589BBA4E490" },
            { 22, "88643852-A285-4061-B9BD-DEF3C569F42A" },
            { 21, "DE9C39C5-7957-46C5-9DC9-B1B68CA55577" },
            { 19, "DE9895DD-A572-4124-AA17-5ABC9BDE8F05" },
            { 17, "887E2B3F-399E-4B0F-8C8F-03CC8AF76406" },
            { 15, "B32C0812-A8E0-49B6-9460-4FBBB2264C37" },
            { 14, "DC9373A2-D1BA-490B-B31B-62A9D29BBF3B" },
            { 11, "6277347C-4CFB-45D6-AE37-C8666510CDDC" },
            { 9, "EA16A56C-20DA-4A61-82C8-D224AC2F4073" }
        };

        private object _application;
        private object _repository;
        private object _termbases;
        private object _termbase;

        /// <summary>
        /// Attributes of the source glossary ("description", "copyright").
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; }

        public TermbaseProxy()
        {
            if (!_applicationClsids.TryGetValue(FenlaTraFactory.AppVersionNumber, out string clsid))
            {
                throw new COMException(FenlaTraFactory.AppVersion);
            }
            _application = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid(clsid)));
            _repository = Get(_application, "LocalRepository");
            _termbases = Get(_repository, "Termbases");
        }

        /// <summary>
        /// Opens the termbase file; it is added to the local repository under its file name first,
        /// unless it is there already.
        /// </summary>
        public void OpenLocalTermbase(string path)
        {
            CloseTermbase();
            string name = Path.GetFileNameWithoutExtension(path);
            try
            {
                Call(_termbases, "Add", path, name, Description());
            }
            catch (COMException e)
            {
                Reports.Log("Termbase " + name + " not added: " + e.Message);
            }
            _termbase = Get(_termbases, "[DISPID=0]", name);
        }

        /// <summary>
        /// Creates the termbase file at path from the definition file xdt and keeps it open.
        /// </summary>
        public void CreateLocalTermbase(string path, string name, string xdt)
        {
            CloseTermbase();
            _termbase = Call(_termbases, "New", name, Description(), xdt, path);
        }

        /// <summary>
        /// Saves the definition of the open termbase as a definition file (.xdt).
        /// </summary>
        public void ExportDefinition(string path)
        {
            Call(Get(_termbase, "Definition"), "SaveAs", path);
        }

        /// <summary>
        /// Runs the import definition file (.xdi) on the open termbase; the definition is stored
        /// in the termbase only for the run.
        /// </summary>
        public void ImportFile(string path)
        {
            object definition = Call(Get(_termbase, "ImportDefinitions"), "Add", Path.GetFileNameWithoutExtension(path), "", path);
            try
            {
                Call(definition, "ProcessImport", MtScript, "", "");
            }
            finally
            {
                Call(definition, "Delete");
            }
        }

        /// <summary>
        /// Runs the export definition file (.xdx) on the open termbase.
        /// </summary>
        public void ExportFile(string path)
        {
            object definition = Call(Get(_termbase, "ExportDefinitions"), "Add", Path.GetFileNameWithoutExtension(path), "", path);
            try
            {
                Call(definition, "ProcessExport", MtScript, "", "");
            }
            finally
            {
                Call(definition, "Delete");
            }
        }

        public void ReorganizeTermbase()
        {
            Call(_termbase, "Reorganise");
        }

        public void CloseTermbase()
        {
            if (_termbase != null)
            {
                Call(_termbase, "Close");
                Release(_termbase);
                _termbase = null;
            }
        }

        /// <summary>
        /// Closes the termbase and lets go of the application, so the termbase file is free for
        /// other readers and writers.
        /// </summary>
        public void Finalise()
        {
            CloseTermbase();
            Release(_termbases);
            Release(_repository);
            Release(_application);
            _termbases = null;
            _repository = null;
            _application = null;
        }

        /// <summary>
        /// The description set in the settings wins over the glossary's own, as in the definition.
        /// </summary>
        private string Description()
        {
            if (ApplicationSettings.Instance.TbDescription != "")
            {
                return ApplicationSettings.Instance.TbDescription;
            }
            return Attributes != null && Attributes.ContainsKey("description") ? Attributes["description"] : "";
        }

        private static object Get(object target, string name, params object[] args)
        {
            return Invoke(target, name, BindingFlags.GetProperty, args);
        }

        private static object Call(object target, string name, params object[] args)
        {
            return Invoke(target, name, BindingFlags.InvokeMethod, args);
        }

        /// <summary>
        /// A late-bound call through IDispatch ("[DISPID=0]" is the default member, the
        /// collections' indexer); the server's own error is thrown as it came, a COMException.
        /// </summary>
        private static object Invoke(object target, string name, BindingFlags kind, object[] args)
        {
            try
            {
                return target.GetType().InvokeMember(name, kind, null, target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static void Release(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.FinalReleaseComObject(comObject);
            }
        }
    }
}

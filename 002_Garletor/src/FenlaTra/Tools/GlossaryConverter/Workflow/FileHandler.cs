/*
 * Routes input files to filters and runs the conversion. For each file, GetFilters picks an input
 * filter by extension, reading .xml and .tbx files to find their real format, and picks an output
 * filter from the format maps or the default. ProcessFiles converts all files in one call when
 * merging is on, or one file at a time otherwise. It turns exceptions into reports and into the
 * shared Coordinator.Cancelled flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Workflow
{
  public class FileHandler
  {
    private Dictionary<string, IFilter> _extensionFilterMap;
    private Converter _converter;

    public Converter GetConverter()
    {
      return _converter;
    }

    public FileHandler()
    {
      _converter = new Converter();

      _extensionFilterMap = new Dictionary<string, IFilter>();
      var filters = ApplicationSettings.Instance.AllFilters;
      foreach (var filter in filters)
      {
        foreach (FileType type in filter.ReadTypes)
        {
          // Keys are lowercased with a leading dot; when two filters read the same extension, the
          // one earlier in AllFilters keeps it.
          string ext = "." + type.Extension.ToLower();
          if (!_extensionFilterMap.ContainsKey(ext))
          {
            _extensionFilterMap.Add(ext, filter);
          }
        }
      }
    }

    public void ProcessFiles(List<string> files)
    {
      // Reset once per run, not between the per-file calls below.
      _converter.FileCounter = 0;

      try
      {
        if (ApplicationSettings.Instance.MergeFiles)
        {
          HandleMultipleFiles(files);
        }
        else
        {
          foreach (var file in files)
          {
            HandleMultipleFiles(new List<string>() { file });
            if (Coordinator.Cancelled)
            {
              break;
            }
          }
        }
      }
      catch (VerifyException ve)
      {
        Reports.VerifyException(ve, ApplicationSettings.Instance.ContentFilterText);
        Log.Exception(ApplicationSettings.Instance.ContentFilterText, ve);
        Coordinator.Cancelled = true;
      }
      catch (ConversionCancelledException)
      {
        // Ignore.
      }
      catch (System.Exception e)
      {
        // Any other failure, including a file whose extension no filter reads, is logged and
        // reported and cancels the run, which also suppresses the finish sound.
        Log.Exception(ResourceLibrary.GetString("ErrOutputPath"), e);
        Reports.Exception(e);
        Coordinator.Cancelled = true;
      }
    }

    public void ProcessFile(string file)
    {
      var list = new List<string>();
      list.Add(file);
      HandleMultipleFiles(list);
    }

    /// <summary>
    /// When merging with a master termbase, the caller's list itself is changed: the termbase is
    /// moved or added to index 0 so it is converted first, e.g. [a, M, b] becomes [M, a, b].
    /// </summary>
    public void HandleMultipleFiles(List<string> files)
    {
      // check if we need to insert the master termbase at the first position.
      var masterTermbase = ApplicationSettings.Instance.MasterTermbase;
      if (ApplicationSettings.Instance.MergeFiles && ApplicationSettings.Instance.UseMasterTermbase && !string.IsNullOrWhiteSpace(masterTermbase))
      {
        if (files.Contains(masterTermbase))
        {
          files.Remove(masterTermbase);
        }
        files.Insert(0, masterTermbase);
      }

      List<IFilter> inputFilters = new List<IFilter>();
      IFilter outputFilter = null;

      foreach (var file in files)
      {
        IFilter inputFilter;
        // Each file overwrites outputFilter, so the last file's choice is the one used for the
        // merged output.
        GetFilters(file, out inputFilter, out outputFilter);
        // A null output filter, from an unrecognised XML file or a missing default, stops the
        // whole batch before any file is converted.
        if (outputFilter == null)
        {
          return;
        }

        inputFilters.Add(inputFilter.Instance);
      }

      // Reset here so the warning below counts only errors logged during this conversion.
      Log.RecentErorrs = 0;

      _converter.Convert(inputFilters, files, outputFilter);

      if (Log.RecentErorrs > 0)
      {
        Reports.Warning("The conversion may not have been complete. Check the log file: " + Log._path);
      }
    }

    private void GetFilters(string file, out IFilter inputFilter, out IFilter outputFilter)
    {
      string ext = Path.GetExtension(file).ToLower();
      // These extensions are ambiguous, so the content decides; the returned marker, such as
      // ".tbx3", is then looked up like a real extension.
      if (ext == ".xml" || ext == ".tbx")
      {
        ext = DetermineXmlType(file);
      }

      // no format was identified?
      if (ext == null)
      {
        outputFilter = inputFilter = null;
        Reports.Error(ResourceLibrary.GetString("ErrUnknownXmlFormat"));
        return;
      }

      // get possible output format
      inputFilter = _extensionFilterMap.ContainsKey(ext) ? _extensionFilterMap[ext] : ApplicationSettings.Instance.AllFilters.First(f => f.ReadTypes.Any(t => "." + t.Extension.ToLower() == ext));
      var filterName = inputFilter.Name;
      var formatMaps = ApplicationSettings.Instance.FormatMaps;
      // A format map whose Source names the input filter sends output to the OutputFilters entry
      // named by its Target.
      if (formatMaps.Any(m => m.Source == filterName))
      {
        var filters = ApplicationSettings.Instance.OutputFilters;
        var outName = formatMaps.First(m => m.Source == filterName).Target;
        outputFilter = filters.First(f => f.Name == outName);
      }
      else
      {
        outputFilter = ApplicationSettings.Instance.DefaultOutputFilter;
      }
    }

    /// <summary>
    /// Returns a marker for the first known element name met in document order, at any depth, e.g.
    /// a .xml file with a martif root yields ".tbx" and one with tbx yields ".tbx3"; null means
    /// none was found.
    /// </summary>
    private string DetermineXmlType(string path)
    {
      string extension = null;
      using (XmlReader reader = IO.GetSaneReader(path))
      {
        while (reader.Read())
        {
          // FenlaTra XDT glosssary?
          if (reader.NodeType == XmlNodeType.Element && reader.Name == "mtf")
          {
            return ".xdt";
          }

          // TBX Version 2?
          if (reader.NodeType == XmlNodeType.Element && reader.Name == "martif")
          {
            return ".tbx";
          }

          // TBX Version 3?
          if (reader.NodeType == XmlNodeType.Element && reader.Name == "tbx")
          {
            return ".tbx3";
          }

          // word glosssary?
          if (reader.NodeType == XmlNodeType.Element && reader.Name == "w:document")
          {
            return ".docx";
          }

          // dictionary?
          if (reader.NodeType == XmlNodeType.Element && reader.Name == "dictionary")
          {
            return ".ets";
          }
        }
      }
      return extension;
    }
  }
}

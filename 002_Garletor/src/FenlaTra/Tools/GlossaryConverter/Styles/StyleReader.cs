/*
 * Loads a named XAML resource dictionary and merges it into a parent dictionary. A style file
 * under DiskStylePath takes precedence. When that file is absent or fails to parse, the copy
 * embedded in the executing assembly under Styles/ is loaded instead, so a user file can override
 * a built-in style of the same name.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Markup;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Styles
{
  class StyleReader
  {
    private static string _DefaultStylePath = "Styles/";
    /// <summary>
    /// Used as a plain prefix, so it must end with a separator: "styles/" plus "Dark" gives
    /// "styles/Dark.xaml". A null value adds nothing, leaving a path relative to the working
    /// directory.
    /// </summary>
    public static string DiskStylePath { get; set; }

    public static void MergeDictionary(ResourceDictionary parent, string styleName)
    {
      ResourceDictionary resources = null;

      // first look for a style file on disk.
      string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
      string stylePath = string.Format("{0}{1}.xaml", DiskStylePath, styleName);
      if (File.Exists(stylePath))
      {
        try
        {
          resources = (ResourceDictionary)XamlReader.Load(new FileStream(stylePath, FileMode.Open, FileAccess.Read, FileShare.Read));
        }
        catch (XamlParseException e)
        {
          string message = "Error parsing style file " + stylePath + "\nUsing default instead.\n\n";
          message += e.Message;
          if (e.InnerException != null && e.InnerException.Message != e.Message)
            message += "\n\nInnerException: " + e.InnerException.Message;

          Reports.Error(message);
        }
      }

      // if not a user defined style then try and load it from the package.
      if (resources == null)
      {
        // A pack URI into the assembly, e.g. "/X;component/Styles/Dark.xaml" for assembly X and
        // style Dark.
        stylePath = string.Format("/{0};component/{1}{2}.xaml", assemblyName, _DefaultStylePath, styleName);
        StreamResourceInfo sri = Application.GetResourceStream(new Uri(stylePath, UriKind.Relative));
        if (sri != null)
        {
          using (Stream stream = sri.Stream)
          {
            resources = (ResourceDictionary)XamlReader.Load(stream);
          }
        }
      }

      // merge to dictionary
      parent.MergedDictionaries.Add(resources);
    }
  }
}

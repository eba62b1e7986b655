using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// Opens the manual, GlossaryConverter.chm beside the program, at a topic.
    /// </summary>
    public static class Man
    {
        /// <summary>
        /// The topic is the name of the manual's page without extension, e.g. "Formats" opens
        /// Formats.htm.
        /// </summary>
        public static void ShowHelp(string topic)
        {
            string helpFile = Path.Combine(ConversionSettings.ExeDirectory(), "GlossaryConverter.chm");
            if (!File.Exists(helpFile))
            {
                Reports.Error(string.Format(ResourceLibrary.GetString("ErrHelpFileNotFound"), helpFile));
                return;
            }
            System.Windows.Forms.Help.ShowHelp(null, helpFile, System.Windows.Forms.HelpNavigator.Topic, topic + ".htm");
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// The flags on the Options tile of the main window: which options that change every
    /// conversion are on (content filter, merging into one file, history).
    /// </summary>
    public partial class OptionsPanel : UserControl
    {
        public OptionsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the texts, again after a change of the interface language.
        /// </summary>
        public void InitOptions()
        {
            ResourceLibrary.Localise(TexFilter);
            ResourceLibrary.Localise(TexMerge);
            ResourceLibrary.Localise(TexHistory);
        }

        /// <summary>
        /// Shows the flags of the options now on, after the settings changed.
        /// </summary>
        public void UpdateOptions()
        {
            ApplicationSettings settings = ApplicationSettings.Instance;
            TexFilter.Visibility = Shown(settings.UseContentFilter);
            TexMerge.Visibility = Shown(settings.MergeFiles);
            TexHistory.Visibility = Shown(settings.ExcelHistorySupport || settings.TbxHistorySupport);
        }

        private static Visibility Shown(bool on)
        {
            return on ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

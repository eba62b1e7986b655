/*
 * Drives the performance options panel: besides localising labels and attaching tooltips, it keeps
 * a speed gauge in step with the chosen options and forwards changes of three filter check boxes
 * to FilterVerifier. A fixed table of weights sets the gauge's maximum at construction, and
 * ChkOptionChanged recomputes the gauge value from that same table, so the table is the state the
 * two share. F1 opens the help topic named "Performance".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using static Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.XamlHelper;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for PerformanceControl.xaml
    /// </summary>
    public partial class PerformanceControl : UserControl
    {
        /// <summary>
        /// Weights keyed by option name that the gauge adds up; every key looked up in
        /// ChkOptionChanged must exist here, or the indexer throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, int> performanceShare;

        public PerformanceControl()
        {
            InitializeComponent();
            chkUseLibreOffice.Localise();
            chkUseFenlatra.Localise();
            chkUseStudio.Localise();
            chkVerifyXml.Localise();
            lblFeatures.Localise();
            lblSpeed.Localise();
            lblConversionTime.Localise();
            lblStartupTime.Localise();
            AccLabelExcelPlainMode.Localise();
            AccLabelAllowRedundantFields.Localise();
            AccLabelPerformanceMode.Localise();

            chkUseLibreOffice.SetToolTip(ResourceLibrary.GetString("TtTryLibreOffice"));
            chkUseFenlatra.SetToolTip(ResourceLibrary.GetString("TtTryFenlaTra"));
            chkUseStudio.SetToolTip(ResourceLibrary.GetString("TtTryStudio"));
            chkPlainExcel.SetToolTip(ResourceLibrary.GetString("TtPlainExcel"));
            chkPerformanceMode.SetToolTip(ResourceLibrary.GetString("TtPerformanceMode"));
            chkAllowRedundantFields.SetToolTip(ResourceLibrary.GetString("TtAllowRedundantFields"));
            chkVerifyXml.SetToolTip(ResourceLibrary.GetString("TtVerifyXml"));

            lblFeatures.SetToolTip(ResourceLibrary.GetString("TtPerformanceGauge"));
            progressSpeed.SetToolTip(ResourceLibrary.GetString("TtPerformanceGauge"));
            lblSpeed.SetToolTip(ResourceLibrary.GetString("TtPerformanceGauge"));

            performanceShare = new Dictionary<string, int>()
            {
                { "Silent", 3 },
                { "Redundant", 4 },
                { "FastRead", 150 },
                { "LargeWrite", 26 },
                { "Format", 6 },
                { "VerifyXml", 8 }
            };

            // The maximum is the sum of all weights, 3+4+150+26+6+8 = 197, so the gauge is full
            // only when every favourable option is in effect.
            int max = 0;
            foreach (int val in performanceShare.Values) max += val;

            progressSpeed.Maximum = max;
            progressSpeed.Background = (SolidColorBrush)Resources["WindowBackgroundBrush"];
            progressSpeed.Foreground = (SolidColorBrush)Resources["WindowTextBrush"];
        }

        private void ChkOptionChanged(object sender, RoutedEventArgs e)
        {
            // FastRead and LargeWrite are always counted, so the gauge never drops below 176 of
            // 197.
            int speed = 0;

            speed += performanceShare["FastRead"];
            speed += performanceShare["LargeWrite"];

            // Each checked option adds its weight, but Verify XML works the other way and adds its
            // weight only when unchecked. Example: performance mode and plain Excel on, redundant
            // fields off and verification on gives 176+3+6 = 185. IsChecked is a nullable bool, so
            // .Value requires each box to hold true or false.
            if (chkPerformanceMode.IsChecked.Value) speed += performanceShare["Silent"];
            if (chkAllowRedundantFields.IsChecked.Value) speed += performanceShare["Redundant"];
            if (chkPlainExcel.IsChecked.Value) speed += performanceShare["Format"];
            if (!chkVerifyXml.IsChecked.Value) speed += performanceShare["VerifyXml"];

            progressSpeed.Value = speed;
        }

        private void ChkFilterOptionChanged(object sender, RoutedEventArgs e)
        {
            // The sender's name picks the filter name passed to UpdateFilters; a name outside the
            // three cases updates nothing.
            switch ((sender as CheckBox).Name)
            {
                case "chkUseLibreOffice":
                    FilterVerifier.UpdateFilters("LibreOfficeFilter");
                    break;
                case "chkUseFenlatra":
                    FilterVerifier.UpdateFilters("TermbaseFilter");
                    break;
                case "chkUseStudio":
                    FilterVerifier.UpdateFilters("SdltmFilter");
                    break;
            }

            // The output filter list is re-sorted on every call, whether or not a filter was
            // updated.
            Extensions.Sort(ApplicationSettings.Instance.OutputFilters);
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only F1 is handled here; any other key passes through untouched.
            if (e.Key == System.Windows.Input.Key.F1)
            {
                Man.ShowHelp("Performance");
            }
        }

        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GatherHotkeys(this);
        }
    }
}

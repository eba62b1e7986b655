using Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for ContentFilterError.xaml
    /// </summary>
    public partial class ContentFilterError : Window
    {
        /// <summary>
        /// Makes the new content filter error viewer.
        /// </summary>
        public ContentFilterError(string filterText, VerifyException error)
        {
            // Named controls only exist after this call.
            InitializeComponent();

            // Display marked errors.
            ResourceLibrary.Localise(this.ButtonClose);
            // Throws if WindowBackgroundBrush is missing from the window resources.
            this.Background = (SolidColorBrush)this.Resources["WindowBackgroundBrush"];
            // Must run after InitializeComponent because it writes to filterBox and messageBox.
            this.MarkErrors(filterText, error);

            // Allow help.
            this.KeyDown += new KeyEventHandler(Window_KeyDown);
        }

        /// <summary>
        /// Allow F1 help to be opened on this dialog.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                Man.ShowHelp("Filters1");
        }

        /// <summary>
        /// Closes the dialog when the close button clicked.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Marks any errors in the regex syntax error.
        /// </summary>
        public void MarkErrors(string filterText, VerifyException error)
        {
            int fromPos = 0;

            // Make a paragraph for the errors.
            Paragraph p = new Paragraph();

            // Clear and add errors.
            filterBox.Document.Blocks.Clear();
            messageBox.Text = error.Message;
            // Positions must be ascending and non-overlapping offsets into filterText, or
            // Substring throws on a negative length.
            foreach (VerifyPosition pos in error.Positions)
            {
                // Add in the text that is not ours.
                string mainText = filterText.Substring(fromPos, pos.Start - fromPos);

                // Add in our error
                string errorString = filterText.Substring(pos.Start, pos.Length);

                // Add to paragraph.
                p.Inlines.Add(new Run(mainText));
                // WarningBrush must be defined in this window's resources for the error text
                // colour.
                p.Inlines.Add(new Bold(new Run(errorString) { Foreground = (System.Windows.Media.Brush)this.FindResource("WarningBrush") }));

                // The next unmarked run starts right after this error.
                fromPos = pos.Start + pos.Length;
            }

            // Add in any remaining text that was not added.
            if (fromPos < filterText.Length)
            {
                // Text after the last error is kept in its normal style.
                string mainText = filterText.Substring(fromPos, filterText.Length - fromPos);
                p.Inlines.Add(new Run(mainText));
            }

            // Add the new paragraph.
            filterBox.Document.Blocks.Add(p);
        }
    }
}

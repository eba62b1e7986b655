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
    /// Interaction logic for ContentFilterControl.xaml
    /// </summary>
    public partial class ContentFilterControl : UserControl
    {
        /// <summary>
        /// Returns the plain text of the Filter box.
        /// </summary>
        public string PlainText
        {
            get
            {
                // The range spans the whole document, so Text includes the line break WPF adds
                // after each paragraph; a set followed by a get may return more than was stored.
                TextRange range = new TextRange(filterBox.Document.ContentStart, filterBox.Document.ContentEnd);
                return range.Text;
            }

            // Replaces all content with one unformatted paragraph, which also removes any error
            // highlighting added by MarkErrors.
            set
            {
                // Clear the document.
                filterBox.Document.Blocks.Clear();

                // Add in the new text.
                filterBox.Document.Blocks.Add(new Paragraph(new Run(value)));
            }
        }

        /// <summary>
        /// Makes the new control.
        /// </summary>
        public ContentFilterControl()
        {
            // Controls must exist before the settings text is loaded into filterBox below.
            InitializeComponent();

            AccLabelUseContentFilter.Text = ResourceLibrary.GetString("LabelUseContentFilter");
            chkRegexCompare.Content = ResourceLibrary.GetString("LabelRegularExpressions");
            btnVerify.Content = ResourceLibrary.GetString("ButtonVerifySyntax");

            // Save the settings when focus is lost.
            this.LostFocus += new RoutedEventHandler(ContentFilterControl_LostFocus);

            // Load the saved filter text.
            PlainText = ApplicationSettings.Instance.ContentFilterText;

            // Set tooltips
            Reports.SetToolTip(chkUseFilter, ResourceLibrary.GetString("TtFilterUse"));
            Reports.SetToolTip(chkRegexCompare, ResourceLibrary.GetString("TtFilterRegex"));
            Reports.SetToolTip(filterBox, ResourceLibrary.GetString("TtFilterInputBox"));
            Reports.SetToolTip(btnVerify, ResourceLibrary.GetString("TtFilterVerify"));
            Reports.SetToolTip(messageBox, ResourceLibrary.GetString("TtFilterMessage"));

            // Checkbox change state.
            chkUseFilter_Checked(null, null);
        }

        /// <summary>
        /// LostFocus is a routed event, so it also fires when focus leaves any child control,
        /// saving the text each time.
        /// </summary>
        private void ContentFilterControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Save changes.
            ApplicationSettings.Instance.ContentFilterText = this.PlainText;
        }

        /// <summary>
        /// Marks any errors in the regex syntax error.
        /// </summary>
        public void MarkErrors(VerifyException error)
        {
            // Read before the document is cleared below, since the cleared box would return no
            // text.
            string filterText = PlainText;
            int fromPos = 0;

            // Make a paragraph for the errors.
            Paragraph p = new Paragraph();

            // Clear and add errors.
            filterBox.Document.Blocks.Clear();
            messageBox.Text = error.Message;
            // Positions must be in ascending order and not overlap: each Substring starts at the
            // end of the previous error, so an earlier or overlapping Start gives a negative
            // length and throws. Example: errors at 2 (length 1) and 5 (length 2) in "a(b)cde"
            // give runs "a(", "b", ")c", "de".
            foreach (VerifyPosition pos in error.Positions)
            {
                // Add in the text that is not ours.
                string mainText = filterText.Substring(fromPos, pos.Start - fromPos);

                // Add in our error
                string errorString = filterText.Substring(pos.Start, pos.Length);

                // Add to paragraph.
                p.Inlines.Add(new Run(mainText));
                // The brush comes from the control's resources; removing WarningBrush from the
                // XAML makes FindResource throw.
                p.Inlines.Add(new Bold(new Run(errorString) { Foreground = (System.Windows.Media.Brush)this.FindResource("WarningBrush") }));

                // Next plain run starts just after this error.
                fromPos = pos.Start + pos.Length;
            }

            // Add in any remaining text that was not added.
            if (fromPos < filterText.Length)
            {
                string mainText = filterText.Substring(fromPos, filterText.Length - fromPos);
                p.Inlines.Add(new Run(mainText));
            }

            // Add the new paragraph.
            filterBox.Document.Blocks.Add(p);
        }

        /// <summary>
        /// Verifies the regex text.
        /// </summary>
        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            // Only VerifyException is caught; any other exception escapes the handler.
            try
            {
                // If the string has changed, then update the list of controls.
                this.PlainText = this.PlainText; // update the controls.

                // Check the parentheses as a seperate process.
                ParenthesesVerifier parenthesesVerifier = new ParenthesesVerifier();
                // Parentheses are checked first, so a bracket error is reported before any other
                // syntax error.
                parenthesesVerifier.Verify(this.PlainText);

                // Check other aspects of the syntax.
                SyntaxVerifier syntaxVerifier = new SyntaxVerifier();
                syntaxVerifier.Verify(this.PlainText);

                // If we are here is no exception, so must have passed.
                messageBox.Text = ResourceLibrary.GetString("FilterOk");
            }
            catch (VerifyException ex)
            {
                // The exception's positions are offsets into PlainText as it was when verified.
                this.MarkErrors(ex);
            }
        }

        /// <summary>
        /// Called when the use content filter option checked.
        /// </summary>
        private void chkUseFilter_Checked(object sender, RoutedEventArgs e)
        {
            // All dependent controls follow the checkbox, including on the initial call from the
            // constructor.
            chkRegexCompare.IsEnabled = filterBox.IsEnabled = btnVerify.IsEnabled = messageBox.IsEnabled = chkUseFilter.IsChecked.Value;
        }

        /// <summary>
        /// Opens a window that gathers all the hotkeys used on this control.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            XamlHelper.GatherHotkeys(this);
        }
    }
}

/*
 * Shows an exception in a window that can be copied or saved. The constructor localises the
 * controls. It then fills the message box with the exception's message, put after an optional
 * extra message. The details box gets the exception's full text followed by a block of setup
 * lines. Report joins the title and both boxes, and the clipboard and file buttons both send that
 * one text, so a copied report and a saved one match.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Shows an error with its details and the setup of this installation, to be copied or saved
    /// for a report. Ctrl+Alt+D in the main window opens it without an error, for the setup alone.
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        /// <summary>
        /// Passes null as the extra message, which the other constructor treats like an empty one:
        /// the message box then shows the exception message alone.
        /// </summary>
        public ExceptionWindow(Exception exception, string title) : this(exception, title, null)
        {
        }

        public ExceptionWindow(Exception exception, string title, string additionalMessage)
        {
            InitializeComponent();
            ResourceLibrary.Localise(TexLabelException);
            ResourceLibrary.Localise(TexMessageErrorReporting);
            ResourceLibrary.Localise(ButtonToClipboard);
            ResourceLibrary.Localise(ButtonToFile);
            ResourceLibrary.Localise(ButtonClose);
            Background = (SolidColorBrush)Resources["WindowBackgroundBrush"];

            Title = title;
            // Example: extra message "Could not read file" and exception message "Access denied"
            // give two lines, "Could not read file", then "Access denied".
            txtMessage.Text = string.IsNullOrEmpty(additionalMessage) ? exception.Message : additionalMessage + "\n" + exception.Message;
            // Joining the exception to a string uses its ToString, so the details hold its type,
            // message and stack trace, then a blank line and the setup lines.
            txtDetails.Text = exception + "\n\n" + SetupInfo();
        }

        /// <summary>
        /// Operating system and process width are reported apart, so a 32 bit process on 64 bit
        /// Windows shows "64 bit" on the OS line and "32 bit process" on the .NET line.
        /// </summary>
        private static string SetupInfo()
        {
            var settings = ApplicationSettings.Instance;
            var sb = new StringBuilder();
            sb.AppendLine("Glossary Converter " + Assembly.GetExecutingAssembly().GetName().Version);
            sb.AppendLine("OS: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? ", 64 bit" : ", 32 bit"));
            sb.AppendLine(".NET: " + Environment.Version + (Environment.Is64BitProcess ? ", 64 bit process" : ", 32 bit process"));
            sb.AppendLine("UI culture: " + System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            sb.AppendLine("Settings: " + ConversionSettings.SettingsFilePath);
            sb.AppendLine("Use FenlaTra: " + settings.UseFenlatra + ", Studio: " + settings.UseStudio + ", LibreOffice: " + settings.UseLibreOffice);
            sb.AppendLine("Default output: " + settings.DefaultOutputFilterName);
            return sb.ToString();
        }

        /// <summary>
        /// Title first, then the message, a blank line and the details, read from the boxes when a
        /// button is pressed.
        /// </summary>
        private string Report()
        {
            return Title + "\n" + txtMessage.Text + "\n\n" + txtDetails.Text;
        }

        private void ButtonToClipboard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(Report());
        }

        private void ButtonToFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.SaveFileDialog();
            // Filter entries pair a display text with a pattern, joined by '|'; text files come
            // first, so the dialog starts on *.txt.
            dialog.Filter = ResourceLibrary.GetString("TextFiles") + " (*.txt)|*.txt|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                File.WriteAllText(dialog.FileName, Report());
                // The button itself confirms the save, so no further box is needed.
                ButtonToFile.Content = ResourceLibrary.GetString("SavedToFile");
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

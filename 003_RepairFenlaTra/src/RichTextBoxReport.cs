/*
 * Writes log lines into a RichTextBox, colouring warnings orange and errors red, and can be called
 * from any thread. Each call appends its text, adds a line break unless InfoFragment suppressed
 * it, scrolls to the end, and then colours only the newly added text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RepairFenlaTra
{
    public class RichTextBoxReport
    {
        RichTextBox _textBox;
        /// <summary>
        /// The flag is instance state, read by AddText, that only InfoFragment changes.
        /// </summary>
        bool _addNewline = true;
        public RichTextBoxReport(RichTextBox textBox)
        {
            _textBox = textBox;
        }

        public void Info(string text)
        {
            AddText(text, Color.Empty);
        }

        /// <summary>
        /// Invoke is synchronous, so even when AddText marshals to the UI thread, the flag is still
        /// false while the text is appended.
        /// </summary>
        public void InfoFragment(string text)
        {
            _addNewline = false;
            AddText(text, Color.Empty);
            _addNewline = true;
        }

        public void Warning(string text)
        {
            AddText(text, Color.Orange);
        }
        public void Error(string text)
        {
            AddText(text, Color.Red);
        }

        public void Exception(Exception ex)
        {
            AddText(ex.ToString(), Color.Red);
        }

        delegate void SetTextCallback(string text, Color color);

        public void AddText(string text, Color colour)
        {
            if (text == null)
            {
                text = "";
            }

            // if the calling thread is somewhere else, use the Invoke version
            if (_textBox.InvokeRequired)
            {
                // Re-enters this same method on the UI thread with the same arguments, then
                // returns so the text is not appended twice.
                var del = new SetTextCallback(AddText);
                _textBox.Invoke(del, new object[] { text, colour });
                return;
            }

            // save position, append new text, move caret/scroll to bottom
            var start = _textBox.TextLength;

            _textBox.AppendText(text);
            if (_addNewline)
            {
                _textBox.AppendText("\r\n");
            }

            // Moves the caret to the end so ScrollToCaret shows the latest line.
            _textBox.Select(_textBox.Text.Length - 1, _textBox.Text.Length - 1);
            _textBox.ScrollToCaret();

            // set colors
            if (colour == Color.Empty)
            {
                _textBox.Refresh();
                return;
            }

            // Start was taken before appending, so this selects exactly the new text and leaves
            // the line break uncoloured.
            _textBox.SelectionStart = start;
            _textBox.SelectionLength = text.Length;
            _textBox.SelectionColor = colour;
            _textBox.Refresh();
        }
    }
}

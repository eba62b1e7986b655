/*
 * Keeps one window's place, size and state in the settings document. Store copies them from a live
 * window, Save writes them under XpathWindows/Name, Load reads them back, and Retrieve applies
 * them to a window. Path builds every key from Name, so Name must be set, by Store or directly,
 * before Save or Load.
 */
using System;
using System.Windows;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.GUI
{
    /// <summary>
    /// Place, size and state of one window, kept in the settings under the windows node by the
    /// window's name.
    /// </summary>
    public class WindowRestorer
    {
        public string Name { get; set; }

        private double      _left;
        private double      _top;
        private double      _width;
        private double      _height;
        private WindowState _state = WindowState.Normal;

        private string Path(string value)
        {
            // E.g. Name "Main" with "Left" gives "/Settings/Windows/Main/Left".
            return ConversionSettings.XpathWindows + "/" + Name + "/" + value;
        }

        public void Load()
        {
            _left   = GetDouble("Left");
            _top    = GetDouble("Top");
            _width  = GetDouble("Width");
            _height = GetDouble("Height");
            // A missing or unreadable State makes TryParse fail, and its out value then resets
            // _state to the enum default, Normal.
            Enum.TryParse(ConversionSettings.GetSetting(Path("State"), null), out _state);
        }

        public void Save()
        {
            // The cast truncates, so 100.7 is stored as 100; all of this stays in memory until
            // ConversionSettings.Save.
            ConversionSettings.AddInt32Setting(Path("Left"), (int)_left);
            ConversionSettings.AddInt32Setting(Path("Top"), (int)_top);
            ConversionSettings.AddInt32Setting(Path("Width"), (int)_width);
            ConversionSettings.AddInt32Setting(Path("Height"), (int)_height);
            ConversionSettings.AddSetting(Path("State"), _state.ToString());
        }

        /// <summary>
        /// A maximised window keeps the bounds it returns to; a minimised one is restored as
        /// normal.
        /// </summary>
        public void Store(string name, Window window)
        {
            Name    = name;
            // Outside the Normal state, RestoreBounds gives the place and size the window had
            // before it was maximised or minimised.
            Rect bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            _left   = bounds.Left;
            _top    = bounds.Top;
            _width  = bounds.Width;
            _height = bounds.Height;
            _state  = window.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
        }

        public void Retrieve(Window window)
        {
            // Position and size go first, so that a maximised window returns to the stored bounds.
            RetrievePosition(window);
            RetrieveSize(window);
            window.WindowState = _state;
        }

        public void RetrievePosition(Window window)
        {
            // Without Manual, WPF would place the window by its startup location and ignore Left
            // and Top.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = _left;
            window.Top  = _top;
        }

        /// <summary>
        /// A size never stored (0) leaves the window's own size.
        /// </summary>
        public void RetrieveSize(Window window)
        {
            if (_width > 0 && _height > 0)
            {
                window.Width  = _width;
                window.Height = _height;
            }
        }

        private double GetDouble(string value)
        {
            // A missing or non-numeric value gives 0, which RetrieveSize takes as never stored.
            return ConversionSettings.GetInt32Setting(Path(value), 0);
        }
    }
}

using System;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// When enabled, this simple class monitors the TXT or CSV file being written to.
    /// This is used to update the progress bar during conversion.
    /// A separate thread is needed to do this continously monitor, as it cannot access
    /// the WPF main thread that controls the progress bar.
    /// </summary>
    class ProgressMonitor
    {
        bool _monitoring = false;
        string _file = null;
        static ProgressMonitor _instance = null;

        /// <summary>
        /// When Txt or Csv exports are used, the export generates the file and then 
        /// reads it in again - so we need to account for 2 x Max.
        /// </summary>
        public int FileModeOffset { get; set; }

        /// <summary>
        /// Which file should be monitored for changes? This is used by the progress bar to check
        /// file size.
        /// </summary>
        public string FilePath 
        { 
            get
            {
                return _file;
            }
           
            set
            {
                _file = value;
            }
        }

        public delegate void SetProgressValueHandler(int val);
        public event SetProgressValueHandler SetProgressValue;

        public static ProgressMonitor Instance
        {
            get 
            { 
                return _instance; 
            }
            private set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Progress maximum value
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// Progress value
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// Construct the monitor
        /// </summary>
        public ProgressMonitor()
        {
            // Each new monitor replaces the static Instance, so the most recently constructed one
            // is the one other code reaches.
            Instance = this;
        }

        /// <summary>
        /// Reset progress state at end of conversion
        /// </summary>
        public void Reset()
        {
            // FileModeOffset is cleared too, so a following run without the read-back phase starts
            // from zero.
            Progress = FileModeOffset = Max = 0;
            FilePath = null;
        }

        /// <summary>
        /// Start monitoring
        /// </summary>
        public void StartMonitoring()
        {
            BackgroundWorker w = new BackgroundWorker();
            w.DoWork += new DoWorkEventHandler(w_DoWork);
            w.RunWorkerAsync();
        }

        void w_DoWork(object sender, DoWorkEventArgs e)
        {
            _monitoring = true;
            int last = -1;

            // Polling interval in milliseconds scales with Max, e.g. Max 50000 gives a 500 ms
            // sleep; a Max under 100 gives zero, so the loop only yields between checks.
            int sleepTime = Max / 100;

            // monitor in progress
            while (_monitoring)
            {
                Thread.Sleep(sleepTime);

                if (_file != null && File.Exists(_file))
                {
                    FileInfo fi = new FileInfo(_file);
                    // Progress only moves forward, so a file that shrinks or is recreated does not
                    // pull the bar back below the value already reached.
                    if (fi.Length + FileModeOffset > Progress)
                    {
                        // File lengths above int.MaxValue do not fit this cast, so Progress is
                        // only meaningful for files smaller than that.
                        Progress = FileModeOffset + (int)fi.Length;
                    }
                }

                // The handler is raised only when the value changes, and it runs on the worker
                // thread, so subscribers must marshal to the UI thread themselves.
                if (Progress != last)
                {
                    last = Progress;
                    if (SetProgressValue != null)
                    {
                        SetProgressValue(Progress);
                    }
                }
            }
        }

        public void StopMonitoring()
        {
            // The loop sees this only after its current sleep ends, so one more report can follow
            // this call.
            _monitoring = false;
        }
    }
}

/*
 * Implements IProgressReporter with members that do nothing, so conversion code can report
 * progress unconditionally when nothing displays it.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// Takes progress reports while no window shows them, and drops them.
    /// </summary>
    public class DummyProgressReporter : IProgressReporter
    {
        public int GetProgressMax()
        {
            // Callers asking for the maximum always get 0, whatever SetProgressMax was given.
            return 0;
        }

        public void InitProgress()
        {
        }

        public void SetProgressIndeterminate(bool value)
        {
        }

        public void SetProgressMax(int val)
        {
        }

        public void SetProgressMessage(string val)
        {
        }

        public void SetProgressValue(int val)
        {
        }

        public void EndProgress(int successfulFiles)
        {
        }
    }
}

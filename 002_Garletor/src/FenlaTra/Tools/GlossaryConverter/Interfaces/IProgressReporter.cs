/*
 * Controls a progress display: set up, given a maximum or made indeterminate, moved with values
 * and messages, and ended with the count of files that succeeded.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    public interface IProgressReporter
    {
        int GetProgressMax();
        void InitProgress();
        void SetProgressIndeterminate(bool value);
        void SetProgressMax(int val);
        void SetProgressMessage(string val);
        void SetProgressValue(int val);
        void EndProgress(int successfulFiles);
    }
}

// Stand-in for the host suite's command progress: ProgressMonitor holds the mode and the last
// reported percentage; not the real progress display.
namespace NorleZo.ApplicationFramework.Commands;

public enum ProgressMode
{
    Neutral,
    Indefinite,
    CanBeCanceled
}

public interface ICommandProgress
{
    ProgressMode Mode { get; set; }
    int PercentCompleted { get; }
}

public interface IProgressReporting
{
    void ReportProgress(int percentCompleted);
}

public interface IProgressProvider
{
    ICommandProgress Progress { get; }
}

public class ProgressMonitor : ICommandProgress, IProgressReporting
{
    public ProgressMode Mode { get; set; }

    public int PercentCompleted { get; private set; }

    public void ReportProgress(int percentCompleted)
    {
        PercentCompleted = percentCompleted;
    }
}

// Stand-in for the host suite's animation video export (the renderer's): steps through the
// requested frames and reports progress, but writes no video file.
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using NorleZo.SlimDx.Controls;

namespace NorleZo.ThreeDModel;

public class AnimationVideoExportStream(Size size, System.Drawing.Point position, int totalTime, DataSources dataSources, RoomManager roomManager,
                                        ShapeAnimationExportController exportController)
{
    public Size Size { get; } = size;
    public System.Drawing.Point Position { get; } = position;

    /// <summary>The number of frames.</summary>
    public int TotalTime { get; } = totalTime;

    public DataSources DataSources { get; } = dataSources;
    public RoomManager RoomManager { get; } = roomManager;
    public ShapeAnimationExportController ExportController { get; } = exportController;
}

public class AnimationVideoExporter
{
    private readonly BehaviorSubject<bool> isExportRunning = new(false);
    private readonly Subject<double> exportProgress = new();

    public int Fps { get; set; } = 25;

    public bool IsExportRunning => isExportRunning.Value;

    public IObservable<bool> IsExportRunningObservable => isExportRunning.AsObservable();

    /// <summary>Percent of the frames done, 0 to 100.</summary>
    public IObservable<double> ExportProgressObservable => exportProgress.AsObservable();

    /// <summary>Would name each written video; no video is written, so it never emits.</summary>
    public IObservable<string> VideoExportedObservable { get; } = Observable.Never<string>();

    /// <summary>
    /// Steps through the frames of the longest stream (the streams play side by side), on a
    /// worker thread when asked to. Does nothing while an export runs.
    /// </summary>
    public void StartExport(string filePath, AnimationVideoExportStream[] streams, bool runInBackground)
    {
        if (IsExportRunning)
        {
            return;
        }

        isExportRunning.OnNext(true);
        void run()
        {
            var frames = streams.Select(s => s.TotalTime).DefaultIfEmpty(0).Max();
            var reported = -1;
            for (var frame = 0; frame <= frames; frame++)
            {
                var percent = frames <= 0 ? 100 : 100 * frame / frames;
                if (percent != reported)
                {
                    reported = percent;
                    exportProgress.OnNext(percent);
                }
            }

            isExportRunning.OnNext(false);
        }

        if (runInBackground)
        {
            Task.Run(run);
        }
        else
        {
            run();
        }
    }
}

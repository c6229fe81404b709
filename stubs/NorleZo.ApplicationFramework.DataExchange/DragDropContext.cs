// Stand-in for the host suite's drag and drop: routes files dropped on a WPF element through the
// converters to a receiver; not the real data exchange framework.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;

namespace NorleZo.ApplicationFramework.DataExchange;

public static class DragDropContext
{
    /// <summary>
    /// Lets the target accept dropped files (FileInfo or DirectoryInfo items) that the first fitting
    /// converter turns into the items the receiver gets. Disposing the result unregisters.
    /// </summary>
    public static IDisposable RegisterDrop(UIElement target, IItemsReceiver receiver, ExchangeModeMapping mapping, IEnumerable<ItemConverterBase> converters)
    {
        var converterList = converters.ToList();

        // Sets the effect and returns the receiving step when the receiver takes the drop; null otherwise.
        Action accept(DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is not string[] paths || paths.Length == 0)
            {
                return null;
            }

            var infos = paths.Select(p => Directory.Exists(p) ? (FileSystemInfo)new DirectoryInfo(p) : new FileInfo(p)).ToList();
            var converter = converterList.FirstOrDefault(c => infos.All(c.CanConvert));
            var modes = mapping.Modes.Where(m => e.AllowedEffects.HasFlag(effect(m))).ToList();
            if (converter == null || modes.Count == 0)
            {
                return null;
            }

            var source = new ItemsSource(infos.Select(converter.Convert));
            var point = e.GetPosition(target);
            var position = new TargetPosition(point.X, point.Y);
            if (!receiver.CanReceive(source, position, modes[0]))
            {
                return null;
            }

            e.Effects = effect(modes[0]);
            return () => receiver.Receive(source, position, modes[0]);
        }

        // Preview events, so that a text box inside the target cannot swallow the files first; drags
        // that don't fit are left to the target's own handling.
        DragEventHandler over = (_, e) => e.Handled = accept(e) != null;
        DragEventHandler drop = (_, e) =>
        {
            var action = accept(e);
            e.Handled = action != null;
            action?.Invoke();
        };

        var allowDrop = target.AllowDrop;
        target.AllowDrop = true;
        target.PreviewDragEnter += over;
        target.PreviewDragOver += over;
        target.PreviewDrop += drop;
        return Disposable.Create(() =>
        {
            target.PreviewDragEnter -= over;
            target.PreviewDragOver -= over;
            target.PreviewDrop -= drop;
            target.AllowDrop = allowDrop;
        });
    }

    private static DragDropEffects effect(ExchangeMode mode) => mode == ExchangeMode.Move ? DragDropEffects.Move : DragDropEffects.Copy;
}

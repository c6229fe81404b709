/*
 * Holds one arbitrary selected object and raises SelectionChanged with the new value on every
 * assignment, including a repeated object or null.
 */
using System;
using NorleZo.ApplicationFramework;

namespace NorleZo.ArtemiSuite.ShapeComparison.Models
{
    public sealed class ObservableSelection : IObservable
    {
        private object selection;
        public event ObservableEventHandler SelectionChanged;

        public object Selection
        {
            get => selection;
            set
            {
                selection = value;
                SelectionChanged?.Invoke(this, new ObservableEventArgs(selection));
            }
        }
    }
}

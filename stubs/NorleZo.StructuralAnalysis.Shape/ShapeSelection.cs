// Stand-in for the host suite's shape selection, the object its shape property page edits:
// holds the selected-shape stream and help topic it is given.
using System;
using NorleZo.Globalization;
using NorleZo.Shape;

namespace NorleZo.StructuralAnalysis.Shape;

public class ShapeSelection(IObservable<IShape> selectedShape, OnlineHelpTopic helpTopic)
{
    public IObservable<IShape> SelectedShape { get; } = selectedShape;
    public OnlineHelpTopic HelpTopic { get; } = helpTopic;
}

/*
 * Bundles the help topic, undo service, video settings, selected-shape stream and shared
 * comparison state into one object so they can be passed together. The constructor stores each
 * reference as given, without checks, and the get-only properties allow no replacement afterwards.
 */
using System;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.Globalization;
using NorleZo.ThreeDModel;

namespace NorleZo.ArtemiSuite.ShapeComparison.Models
{
    public class ShapeComparisonSelection
    {
        public ShapeComparisonSelection(OnlineHelpTopic helpTopic, IUndoService undoService, ShapeAnimationVideoSettings videoSettings, IObservable<Shape.IShape> selectedShapeObservable, ShapeComparisonState shapeComparisonState)
        {
            this.HelpTopic = helpTopic;
            this.UndoService = undoService;
            this.VideoSettings = videoSettings;
            this.SelectedShapeObservable = selectedShapeObservable;
            this.ShapeComparisonState = shapeComparisonState;
        }

        public OnlineHelpTopic HelpTopic { get; }

        public IUndoService UndoService { get; }

        public ShapeAnimationVideoSettings VideoSettings { get; }
        
        public IObservable<Shape.IShape> SelectedShapeObservable { get; }
        
        public ShapeComparisonState ShapeComparisonState { get; }
    }
}

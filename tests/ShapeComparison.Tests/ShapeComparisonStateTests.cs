/*
 * Tests how the comparison state publishes its settings: a new subscriber first gets the current
 * value, the mode and group view setters publish only changes, the group threshold is clamped to 0
 * through 1 and ignores a tiny change, and the visualize flag publishes every set.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.Presentation;
using Xunit;

namespace NorleZo.ArtemiSuite.ShapeComparison.Tests
{
    public class ShapeComparisonStateTests
    {
        /// <summary>
        /// The state starts in CompareMode.Dual and MacMode.AutoMac with the given threshold and
        /// every coupling off, and its sources never emit, so only the setters under test publish.
        /// </summary>
        private static ShapeComparisonState createState(double groupThreshold = 0.5) =>
            new ShapeComparisonState(CompareMode.Dual, MacMode.AutoMac, groupThreshold, false, false,
                new CouplingManager(false, false, false, false, null, null, null, null),
                Observable.Never<ShapeAnalyzer>(), Observable.Never<ShapeAnalyzer>(),
                Observable.Never<PageFormat>(), _ => { });

        [Fact]
        public void GroupThreshold_IsClampedToUnitIntervalAndIgnoresTinyChanges()
        {
            var state = createState();
            var published = new List<double>();
            using var subscription = state.GroupThresholdState.Subscribe(published.Add);

            state.GroupThreshold = 0.5000001;
            state.GroupThreshold = 1.4;
            state.GroupThreshold = -0.2;

            // 0.5 is the value given on subscribe; the set to 0.5000001 is too small a change to
            // publish, 1.4 is clamped to 1.0, and -0.2 is clamped to 0.0.
            Assert.Equal(new[] { 0.5, 1.0, 0.0 }, published);
            Assert.Equal(0.0, state.GroupThreshold);
        }

        [Fact]
        public void ModeAndGroupViewSetters_PublishOnlyRealChanges()
        {
            var state = createState();
            var compareModes = new List<CompareMode>();
            var macModes = new List<MacMode>();
            var groupViews = new List<bool>();
            using var a = state.CompareModeState.Subscribe(compareModes.Add);
            using var b = state.MacModeState.Subscribe(macModes.Add);
            using var c = state.ShowGroupViewState.Subscribe(groupViews.Add);

            state.CompareMode = CompareMode.Dual;
            state.CompareMode = CompareMode.Single;
            state.MacMode = MacMode.AutoMac;
            state.MacMode = MacMode.Mac;
            state.ShowGroupView = false;
            state.ShowGroupView = true;

            // Dual was already the mode, so setting it again adds nothing after the Dual given on
            // subscribe.
            Assert.Equal(new[] { CompareMode.Dual, CompareMode.Single }, compareModes);
            Assert.Equal(new[] { MacMode.AutoMac, MacMode.Mac }, macModes);
            Assert.Equal(new[] { false, true }, groupViews);
        }

        [Fact]
        public void VisualizeGroupThreshold_PublishesEverySet()
        {
            var state = createState();
            var published = new List<bool>();
            using var subscription = state.VisualizeGroupThresholdState.Subscribe(published.Add);

            state.VisualizeGroupThreshold = false;
            state.VisualizeGroupThreshold = false;

            // The first false comes on subscribe, and each of the two sets publishes again even
            // though the value does not change.
            Assert.Equal(new[] { false, false, false }, published);
        }
    }
}

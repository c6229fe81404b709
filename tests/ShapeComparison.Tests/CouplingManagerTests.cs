/*
 * Tests the manager of four coupling switches (view, motion axis, color band axis, clock) and a
 * clock phase offset: turning a switch on through its factory, the XML round trip, refused XML,
 * the offset's range, and the undo step that the view model records for each change.
 */
using System.Xml;
using System.Xml.Linq;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.ViewModels;
using NorleZo.ThreeDModel;
using NorleZo.Xml;
using Xunit;

namespace NorleZo.ArtemiSuite.ShapeComparison.Tests
{
    public class CouplingManagerTests
    {
        /// <summary>
        /// Each factory call gives a coupling whose action does nothing, so a requested switch can
        /// turn on.
        /// </summary>
        private static Coupling couple() => new Coupling(() => { });

        private static CouplingManager createManager(bool isCoupled = false) =>
            new CouplingManager(isCoupled, isCoupled, isCoupled, isCoupled, couple, couple, couple, couple);

        [Fact]
        public void RequestedCouplingWhoseFactoryReturnsNull_StaysOffAndIsSavedAsOff()
        {
            // View coupling is requested, but its factory returns null, so that switch stays off;
            // motion axis coupling has a real factory and turns on.
            var source = new CouplingManager(true, true, false, false, () => null, couple, couple, couple);
            Assert.False(source.IsViewCoupled);
            Assert.True(source.IsMotionAxisCoupled);

            // The manager that is restored starts with every switch on, so the off view switch
            // must come from the XML and not from a default.
            var restored = createManager(isCoupled: true);
            restored.FromXml(source.ToXml());

            Assert.False(restored.IsViewCoupled);
            Assert.True(restored.IsMotionAxisCoupled);
        }

        [Fact]
        public void ToXmlAndFromXml_KeepTheFourCouplingsAndThePhaseOffset()
        {
            var source = createManager();
            source.IsViewCoupled = true;
            source.IsColorBandAxisCoupled = true;
            source.ClockPhaseOffset = 42.5;

            var restored = createManager(isCoupled: true);
            restored.FromXml(source.ToXml());

            Assert.True(restored.IsViewCoupled);
            Assert.False(restored.IsMotionAxisCoupled);
            Assert.True(restored.IsColorBandAxisCoupled);
            Assert.False(restored.IsClockCoupled);
            Assert.Equal(42.5, restored.ClockPhaseOffset);
        }

        [Fact]
        public void FromXml_RefusesWrongRootOrVersionAndIgnoresNull()
        {
            var manager = createManager(isCoupled: true);
            manager.ClockPhaseOffset = 10;
            var wrongVersion = new XElement(CouplingManager.SerializationId);
            wrongVersion.AddVersionToElement(2);

            // The root here is named Coupling, not the manager's SerializationId, and the next
            // element has the right name but version 2; both are refused with an XmlException.
            Assert.Throws<XmlException>(() => manager.FromXml(new XElement("Coupling")));
            Assert.Throws<XmlException>(() => manager.FromXml(wrongVersion));
            manager.FromXml(null);

            // Neither refused element nor the null one changed anything: every switch stays on and
            // the offset stays 10.
            Assert.True(manager.IsViewCoupled && manager.IsMotionAxisCoupled && manager.IsColorBandAxisCoupled && manager.IsClockCoupled);
            Assert.Equal(10, manager.ClockPhaseOffset);
        }

        /// <summary>
        /// Out-of-range offsets are clamped, not wrapped: 200 gives 180 where wrapping would give
        /// -160, and -500 gives -180; -90 is inside the range and is kept.
        /// </summary>
        [Theory]
        [InlineData(200, 180)]
        [InlineData(-500, -180)]
        [InlineData(-90, -90)]
        public void ClockPhaseOffset_IsHeldWithinPlusMinus180(double value, double expected)
        {
            var manager = createManager();

            manager.ClockPhaseOffset = value;

            Assert.Equal(expected, manager.ClockPhaseOffset);
        }

        [Fact]
        public void CouplingViewModel_EachSetRecordsAnUndoActionThatRestoresTheOldValue()
        {
            var undoService = new UndoService();
            var manager = createManager();
            var viewModel = new CouplingViewModel(manager, undoService);

            viewModel.IsViewCoupled = true;
            viewModel.IsMotionAxisCoupled = true;
            viewModel.IsColorBandAxisCoupled = true;
            viewModel.IsClockCoupled = true;
            viewModel.ClockPhaseOffset = 90;

            // Undo runs newest first, so each call takes back one set, starting with the offset of
            // 90 and ending with the view switch.
            undoService.Undo();
            Assert.Equal(0, manager.ClockPhaseOffset);
            undoService.Undo();
            Assert.False(manager.IsClockCoupled);
            undoService.Undo();
            Assert.False(manager.IsColorBandAxisCoupled);
            undoService.Undo();
            Assert.False(manager.IsMotionAxisCoupled);
            undoService.Undo();
            Assert.False(manager.IsViewCoupled);
        }
    }
}

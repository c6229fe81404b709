/*
 * Tests the handler that saves a comparison project through a given save function: the file path
 * it completes with an extension, keeps and announces, the Saving and Saved events around a save,
 * and how it sets the undo service's dirty flag after a save or a cleared file.
 */
using System;
using System.Collections.Generic;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Module;
using Xunit;

namespace NorleZo.ArtemiSuite.ShapeComparison.Tests
{
    public class ShapeComparisonPersistenceHandlerTests
    {
        [Fact]
        public void SaveAs_WithoutExtension_SavesProjectFileTakesPathAndClearsDirtyFlag()
        {
            var undoService = new UndoService();
            undoService.SetDirty();
            var savedTo = new List<string>();
            var announced = new List<string>();
            // The arguments are the save function, the current file path (null for none), a
            // function returning a string, and the undo service whose dirty flag the handler reads
            // and clears.
            using var handler = new ShapeComparisonPersistenceHandler(path => { savedTo.Add(path); return true; }, null, () => "Doc", undoService);
            using var subscription = handler.FilePathChanged.Subscribe(announced.Add);

            // A path without an extension gets .vsc, and that full path is what the save function
            // receives, what FilePath holds and what FilePathChanged emits once.
            Assert.True(handler.SaveAs("projects/run1"));

            Assert.Equal(new[] { "projects/run1.vsc" }, savedTo);
            Assert.Equal("projects/run1.vsc", handler.FilePath);
            Assert.Equal(new[] { "projects/run1.vsc" }, announced);
            Assert.False(handler.IsDirty);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Save_ThatFailsOrThrows_KeepsPathAndDirtyFlagAndStillEmitsSavedAfterSaving(bool throws)
        {
            var undoService = new UndoService();
            undoService.SetDirty();
            var events = new List<string>();
            using var handler = new ShapeComparisonPersistenceHandler(
                _ => throws ? throw new InvalidOperationException("disk full") : false, "old.vsc", () => "Doc", undoService);
            using var saving = handler.Saving.Subscribe(_ => events.Add("Saving"));
            using var saved = handler.Saved.Subscribe(_ => events.Add("Saved"));

            Assert.False(handler.Save());

            // Saved follows Saving even when the save fails.
            Assert.Equal(new[] { "Saving", "Saved" }, events);
            Assert.Equal("old.vsc", handler.FilePath);
            Assert.True(handler.IsDirty);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClearFile_ForgetsTheFileAndLeavesDirtyOnlyWhenAsked(bool shouldBeDirty)
        {
            var undoService = new UndoService();
            undoService.SetDirty();
            using var handler = new ShapeComparisonPersistenceHandler(_ => true, "old.vsc", () => "Doc", undoService);

            handler.ClearFile(shouldBeDirty);

            Assert.False(handler.HasFile);
            Assert.Equal(shouldBeDirty, handler.IsDirty);
        }
    }
}

/*
 * Tests the conversion path dialog's view model: the save path it derives from the source file,
 * the warning that names which of its two paths is still missing, and the accept state it reports
 * through the dialog interaction after the dialog opens.
 */
using System.Collections.Generic;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.ArtemiSuite.ShapeComparison.ShapeTableConverter;
using NorleZo.UI;
using Xunit;

namespace NorleZo.ArtemiSuite.ShapeComparison.Tests
{
    public class ConversionPathSelectionViewModelTests
    {
        /// <summary>
        /// Records each SetAcceptEnabled call in order, so a test can compare the whole sequence of
        /// reports and not only the last one.
        /// </summary>
        private sealed class RecordingInteraction : IDialogInteraction
        {
            public List<bool> AcceptEnabled { get; } = new List<bool>();

            public void SetAcceptEnabled(bool isEnabled) => AcceptEnabled.Add(isEnabled);
        }

        [Fact]
        public void SaveToPath_TakesTheShapeTableExtension()
        {
            var viewModel = new ConversionPathSelectionViewModel("models/plate.pch", true);

            // The folder and file name stay and only the extension changes: models/plate.pch gives
            // models/plate.stl.
            Assert.Equal("models/plate.stl", viewModel.SaveToPath);
        }

        [Fact]
        public void ValidationFieldsWarning_NamesWhatIsMissing()
        {
            var viewModel = new ConversionPathSelectionViewModel(null, false);
            // A null source path leaves the save path unset, so at first both paths are missing.
            Assert.Equal(ShapeComparison_Module_Strings.Cmd_InfoText_ConvPathSelection_ValidationWarning_SelectBoth, viewModel.ValidationFieldsWarning);

            viewModel.SaveToPath = "plate.stl";
            Assert.Equal(ShapeComparison_Module_Strings.Cmd_InfoText_ConvPathSelection_ValidationWarning_SelectLib, viewModel.ValidationFieldsWarning);

            viewModel.MeasPointLibPath = "plate.mplc";
            viewModel.SaveToPath = null;
            Assert.Equal(ShapeComparison_Module_Strings.Cmd_InfoText_ConvPathSelection_ValidationWarning_SelectSaveLocation, viewModel.ValidationFieldsWarning);

            viewModel.SaveToPath = "plate.stl";
            // Once both paths are set, the warning is the empty string, not null.
            Assert.Equal(string.Empty, viewModel.ValidationFieldsWarning);
        }

        [Fact]
        public void Accept_IsEnabledOnlyOnceTheDialogIsOpenAndBothPathsAreSet()
        {
            var viewModel = new ConversionPathSelectionViewModel("plate.pch", true);
            viewModel.MeasPointLibPath = "plate.mplc";
            var interaction = new RecordingInteraction();

            viewModel.DialogOpened(interaction);
            // Opening reports false at once, even though both paths are already set here.
            Assert.Equal(new[] { false }, interaction.AcceptEnabled);

            viewModel.MeasPointLibPath = string.Empty;
            viewModel.MeasPointLibPath = "plate.mplc";

            // Each later change of the library path adds one report: clearing it gives false, and
            // setting it again gives true.
            Assert.Equal(new[] { false, false, true }, interaction.AcceptEnabled);
        }
    }
}

/*
 * View model for choosing a measurement point library, a save location for a shape table, and
 * optionally an input length unit. Each path setter normalizes its value, rechecks whether the
 * dialog's accept button may be enabled, and raises change notices for the path and for
 * ValidationFieldsWarning. Accept is enabled only while both paths are non-empty. The dialog hands
 * over its button control through DialogOpened, and path changes before that call leave the
 * buttons untouched.
 */
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.Fundamentals;
using NorleZo.Quantities;
using NorleZo.StaticResources;
using NorleZo.UI;
using NorleZo.UI.Framework.Infrastructure;
using System.Collections.Generic;
using System.IO;

namespace NorleZo.ArtemiSuite.ShapeComparison.ShapeTableConverter
{
    public class ConversionPathSelectionViewModel : ViewModelBase, IDialogDataContext
    {
        #region fields

        #region Fields representing UI-input

        /// <summary>
        /// Null until DialogOpened runs; manageCanAccept returns early while it is null.
        /// </summary>
        private IDialogInteraction dialogInteraction;
        private string measPointLibPath;
        private string saveToPath;
        private Unit selectedUnit;

        #endregion

        #endregion

        #region constructor (docking)

        /// <summary>
        /// The path setters run here before any dialog interaction exists, so they only normalize
        /// values. A given filePath is forced to the shape table extension. The unit list offers
        /// the length units compatible with StaticQuantities.Length, and millimetres are
        /// preselected.
        /// </summary>
        public ConversionPathSelectionViewModel(string filePath, bool showUnitSelection)
        {
            MeasPointLibPath = string.Empty;
            SaveToPath = filePath ?? string.Empty;

            IsLibraryValid = false;

            ShowUnitSelection = showUnitSelection;
            Units = new List<Unit>(StaticQuantities.Length.GetCompatibleUnits(true));
            this.selectedUnit = UnitFactory.Create("mm");
        }

        #endregion

        #region properties

                #region properties representing UI-input

        public string MeasPointLibPath
        {
            get
            {
                return this.measPointLibPath;
            }
            set
            {
                // Null is stored as empty, so every later check only needs to test for empty.
                this.measPointLibPath = string.IsNullOrEmpty(value) ? string.Empty : value;
  
                this.manageCanAccept();
                this.OnPropertyChanged("MeasPointLibPath");
                this.OnPropertyChanged("ValidationFieldsWarning");
            }
        }

        public string SaveToPath
        {
            get
            {
                return this.saveToPath;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.saveToPath = string.Empty;
                }
                else if (Path.GetExtension(value) != FileTypes.ShapeTable.Extension)
                {
                    this.saveToPath = Path.ChangeExtension(value, FileTypes.ShapeTable.Extension);
                }
                else
                {
                    this.saveToPath = value;
                }

                this.manageCanAccept();
                this.OnPropertyChanged("SaveToPath");
                this.OnPropertyChanged("ValidationFieldsWarning");
            }
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public bool ShowUnitSelection { get; }

        public IEnumerable<Unit> Units { get; }

        public Unit SelectedUnit
        {
            get
            {
                return this.selectedUnit;
            }
            set
            {
                this.selectedUnit = value;
                this.OnPropertyChanged("SelectedUnit");
            }
        }

        #endregion

        #region properties representing calculated values shown on the UI

        /// <summary>
        /// Set only by the constructor, and always to false.
        /// </summary>
        public bool IsLibraryValid { get; }

        /// <summary>
        /// Reports the first problem in this order: both paths missing, then the library missing,
        /// then the save location missing. Returns empty when both paths are set.
        /// </summary>
        public string ValidationFieldsWarning
        {
            get
            {
                if (string.IsNullOrEmpty(MeasPointLibPath) && string.IsNullOrEmpty(SaveToPath))
                {
                    return ShapeComparison_Module_Strings.Cmd_InfoText_ConvPathSelection_ValidationWarning_SelectBoth;
                }

                if (string.IsNullOrEmpty(MeasPointLibPath))
                {
                    return ShapeComparison_Module_Strings.Cmd_InfoText_ConvPathSelection_ValidationWarning_SelectLib;
                }

                if (string.IsNullOrEmpty(SaveToPath))
                {
                    return ShapeComparison_Module_Strings.Cmd_InfoText_ConvPathSelection_ValidationWarning_SelectSaveLocation;
                }

                return string.Empty;
            }
        }

        public string ShapeTableFileFilter => FileTypes.ShapeTable.Filter;
        public string MeasPointLibFileFilter => FileTypes.MeasurementPointLibrary.Filter;

        #endregion

        #endregion

        /// <summary>
        /// Enables accept only when both backing paths are non-empty.
        /// </summary>
        private void manageCanAccept()
        {
            if (dialogInteraction is null)
            {
                return;
            }

            if (string.IsNullOrEmpty(this.saveToPath) || string.IsNullOrEmpty(this.measPointLibPath))
            {
                this.dialogInteraction.SetAcceptEnabled(false);
            }
            else
            {
                this.dialogInteraction.SetAcceptEnabled(true);
            }
        }

        /// <summary>
        /// Disables accept even when both paths are already filled; accept only becomes enabled
        /// after a path setter runs again.
        /// </summary>
        public void DialogOpened(IDialogInteraction dialogButtonService)
        {
            this.dialogInteraction = dialogButtonService;
            this.dialogInteraction.SetAcceptEnabled(false);
        }

        public void DialogClosed()
        {
            //Nothing to do..
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using NorleZo.Presentation.Contents;
using NorleZo.UI.Framework.Infrastructure;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.Presentation.UI;

namespace NorleZo.ArtemiSuite.ShapeComparison.ViewModels
{
    /// <summary>
    /// The view model for the property page of the shape comparison state.
    /// </summary>
    public class ShapeComparisonPropertyPageViewModel : 
        ViewModelBase
    {
        private readonly ShapeComparisonState shapeComparisonState;
        private readonly IUndoService undoService;
        private readonly IDisposable subscription;
        private readonly ObservableCollection<MacMode> availableMacModes;

        /// <summary>
        /// Creates a new instance of the <see cref="ShapeComparisonPropertyPageViewModel"/> class.
        /// </summary>
        public ShapeComparisonPropertyPageViewModel(ShapeComparisonState shapeComparisonState, IUndoService undoService)
        {
            this.shapeComparisonState = shapeComparisonState;
            this.undoService = undoService;
            // The coupling view model is owned here and disposed in OnDispose together with the
            // subscriptions.
            this.CouplingViewModel = new CouplingViewModel(shapeComparisonState.CouplingManager, undoService);
            PageFormatViewModel = new PageFormatViewModel(true, true, undoService);

            // NoMac is the only mode present from the start and is never removed, so the fallback
            // in updateAvailableMacModes always has a valid target.
            availableMacModes = new ObservableCollection<MacMode>()
            {
                MacMode.NoMac,
            };

            var compositeDisposable = new CompositeDisposable();

            // update page format
            compositeDisposable.Add(PageFormatViewModel.PageFormatChanged.Subscribe(shapeComparisonState.SetPageFormat));

            // notify property changed when dependent variables change
            compositeDisposable.Add(Observable.Merge(
                    shapeComparisonState.TableAHasDataState,
                    shapeComparisonState.TableBHasDataState
                )
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    // The available modes are rebuilt before SelectedMacMode is announced, because
                    // the rebuild may reset the mode to one that is still offered.
                    this.updateAvailableMacModes();
                    this.OnPropertyChanged(nameof(IsCouplingEnabled));
                    this.OnPropertyChanged(nameof(SelectedMacMode));
                    this.OnPropertyChanged(nameof(ShowGroupView));
                }));

            compositeDisposable.Add(shapeComparisonState.GroupThresholdState
                .Subscribe(_ => this.OnPropertyChanged(nameof(this.MacThreshold))));

            compositeDisposable.Add(shapeComparisonState.MacModeState
                .Subscribe(_ =>
                {
                    OnPropertyChanged(nameof(SelectedMacMode));
                    OnPropertyChanged(nameof(VisualizeGroupThresholdEnabled));
                }));

            compositeDisposable.Add(shapeComparisonState.ShowGroupViewState
                .Subscribe(_ => OnPropertyChanged(nameof(ShowGroupView))));

            compositeDisposable.Add(shapeComparisonState.AnalyzerChangedObservable
                .ObserveOnDispatcher()
                .Subscribe(_ => this.updateAvailableMacModes()));

            compositeDisposable.Add(shapeComparisonState.VisualizeGroupThresholdState
                .DistinctUntilChanged()
                .Subscribe(_ => OnPropertyChanged(nameof(VisualizeGroupThreshold))));

            compositeDisposable.Add(shapeComparisonState.PageFormatObservable.Subscribe(pageFormat => PageFormatViewModel.CurrentPageFormat = pageFormat));

            subscription = compositeDisposable;
        }

        protected override void OnDispose()
        {
            // Subscriptions are ended before the child view model is disposed, so no notification
            // reaches it after disposal.
            subscription.Dispose();
            this.CouplingViewModel.Dispose();

            base.OnDispose();
        }

        /// <summary>
        /// Gets the coupling view model for this property page.
        /// </summary>
        public CouplingViewModel CouplingViewModel { get; }

        /// <summary>
        /// Gets whether coupling is enabled or greyed out.
        /// </summary>
        public bool IsCouplingEnabled => this.shapeComparisonState.TableAHasData && this.shapeComparisonState.TableBHasData;

        /// <summary>
        /// Gets the available MAC modes.
        /// </summary>
        public IEnumerable<MacMode> AvailableMacModes => this.availableMacModes;

        /// <summary>
        /// Gets whether the group view is shown or not.
        /// </summary>
        public bool ShowGroupView => shapeComparisonState.ShowGroupView;

        /// <summary>
        /// Gets or sets the mac threshold.
        /// </summary>
        public double MacThreshold
        {
            get => this.shapeComparisonState.GroupThreshold;
            set
            {
                // The old threshold is read through the getter before the state is set, so undo
                // returns to the prior value.
                undoService.AddAction(new PropertyChangedAction(nameof(shapeComparisonState.GroupThreshold), shapeComparisonState, MacThreshold, value, ShapeComparison_Module_Strings.Descr_Undo_GroupThresholdChanged));
                shapeComparisonState.GroupThreshold = value;
            }
        }

        /// <summary>
        /// Gets or sets the mac mode.
        /// </summary>
        public MacMode SelectedMacMode
        {
            get => this.shapeComparisonState.MacMode;
            set
            {
                // Setting a mode that is not in AvailableMacModes is not rejected here; only a
                // later rebuild of the list would replace it.
                undoService.AddAction(new PropertyChangedAction(nameof(shapeComparisonState.MacMode), shapeComparisonState, SelectedMacMode, value, ShapeComparison_Module_Strings.Descr_Undo_MacModeChanged));
                shapeComparisonState.MacMode = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the mac threshold should be visualized in the group view.
        /// </summary>
        public bool VisualizeGroupThreshold
        {
            get => shapeComparisonState.VisualizeGroupThreshold;
            set
            {
                var description = value
                    ? ShapeComparison_Module_Strings.Descr_Undo_ShowThreshold
                    : ShapeComparison_Module_Strings.Descr_Undo_HideThreshold;

                undoService.AddAction(new PropertyChangedAction(nameof(shapeComparisonState.VisualizeGroupThreshold), shapeComparisonState, VisualizeGroupThreshold, value, description));
                shapeComparisonState.VisualizeGroupThreshold = value;
            }
        }

        /// <summary>
        /// Indicates whether the visualize group threshold should be enabled or not.
        /// </summary>
        public bool VisualizeGroupThresholdEnabled => shapeComparisonState.MacMode != MacMode.NoMac;

        /// <summary>
        /// Gets the page format view model.
        /// </summary>
        public PageFormatViewModel PageFormatViewModel { get; }

        /// <summary>
        /// Updates the list of available mac modes based on the data on hand.
        /// </summary>
        private void updateAvailableMacModes()
        {
            // In single mode only table A decides whether AutoMac is offered, and Mac is never
            // offered in this mode.
            if (shapeComparisonState.CompareMode == CompareMode.Single)
            {
                // Contains guards against adding AutoMac twice, because this method runs on every
                // table and analyzer change.
                if (shapeComparisonState.TableAHasData && !availableMacModes.Contains(MacMode.AutoMac))
                {
                    this.availableMacModes.Add(MacMode.AutoMac);
                }
                else if (!shapeComparisonState.TableAHasData)
                {
                    this.availableMacModes.Remove(MacMode.AutoMac);
                }

                this.availableMacModes.Remove(MacMode.Mac);
            }
            else
            {
                // AutoMac needs data in at least one table, while Mac below needs both tables and
                // measurement points in both analyzers.
                if (shapeComparisonState.TableAHasData || shapeComparisonState.TableBHasData)
                {
                    if (!availableMacModes.Contains(MacMode.AutoMac))
                    {
                        availableMacModes.Add(MacMode.AutoMac);
                    }

                    // if both tables hold data and both analyzers have measurement points, activate MAC
                    if (shapeComparisonState.TableAHasData && 
                        shapeComparisonState.TableBHasData && 
                        shapeComparisonState.AnalyzerAHasMeasPoints && 
                        shapeComparisonState.AnalyzerBHasMeasPoints)
                    {
                        if (!availableMacModes.Contains(MacMode.Mac))
                        {
                            availableMacModes.Add(MacMode.Mac);
                        }
                    }
                    else
                    {
                        availableMacModes.Remove(MacMode.Mac);
                    }
                }
                else
                {
                    this.availableMacModes.Remove(MacMode.AutoMac);
                    this.availableMacModes.Remove(MacMode.Mac);
                }
            }

            // If the current mode was just withdrawn, fall back to AutoMac when it is offered,
            // otherwise to NoMac. This is written straight to the state, bypassing the undo stack.
            if (!this.availableMacModes.Contains(this.SelectedMacMode))
            {
                shapeComparisonState.MacMode = availableMacModes.Contains(MacMode.AutoMac) ? MacMode.AutoMac : MacMode.NoMac;
            }
        }
    }
}

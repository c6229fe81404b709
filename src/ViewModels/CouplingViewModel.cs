/*
 * Exposes the view, motion axis, color band axis and clock coupling flags and the clock phase
 * offset of a CouplingManager as bindable properties. Each setter records a PropertyChangedAction
 * holding the manager, the property name, the old and new value and a localized description, then
 * writes the value to the manager. Change notifications come from the manager's observables rather
 * than from the setters, so bound controls refresh whenever the manager changes, including changes
 * not made through this view model. The subscriptions live until the view model is disposed.
 */
using System;
using System.Reactive.Disposables;
using NorleZo.Presentation.Contents;
using NorleZo.UI.Framework.Infrastructure;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;

namespace NorleZo.ArtemiSuite.ShapeComparison.ViewModels
{
	/// <summary>
	/// View model for coupling/decoupling.
	/// </summary>
    public sealed class CouplingViewModel : 
        ViewModelBase
    {
        /// <summary>
        /// Shared state object; every getter reads through to it and nothing is cached here.
        /// </summary>
        private readonly CouplingManager couplingManager;
        private readonly IUndoService undoService;
        /// <summary>
        /// Holds both manager subscriptions as one disposable so OnDispose can release them
        /// together.
        /// </summary>
        private readonly IDisposable subscription;

        public CouplingViewModel(
            CouplingManager couplingManager,
            IUndoService undoService)
        {
            this.couplingManager = couplingManager;
            this.undoService = undoService;

            var compositeDisposable = new CompositeDisposable();

            // The payload is ignored, so any coupling change raises notifications for all four
            // flags.
            compositeDisposable.Add(couplingManager.CouplingChangedObservable
                .Subscribe(_ =>
                {
                    this.OnPropertyChanged(nameof(IsViewCoupled));
                    this.OnPropertyChanged(nameof(IsMotionAxisCoupled));
                    this.OnPropertyChanged(nameof(IsColorBandAxisCoupled));
                    this.OnPropertyChanged(nameof(IsClockCoupled));
                }));

            compositeDisposable.Add(couplingManager.ClockPhaseOffsetState
                .Subscribe(_ => this.OnPropertyChanged(nameof(ClockPhaseOffset))));

            subscription = compositeDisposable;
        }

        protected override void OnDispose()
        {
            // Unsubscribing here stops the manager from raising change notifications on a disposed
            // view model.
            subscription?.Dispose();

            base.OnDispose();
        }


        public bool IsViewCoupled
        {
            get => couplingManager.IsViewCoupled;
            set
            {
                var description = value
                    ? ShapeComparison_Module_Strings.Descr_Undo_ViewCoupled
                    : ShapeComparison_Module_Strings.Descr_Undo_ViewDecoupled;

                // The current value is read through the getter before the manager is written, so
                // the action stores the old value; swapping these two lines would record the new
                // value twice. No equality check is made, so setting an unchanged value still adds
                // an action.
                undoService.AddAction(new PropertyChangedAction(nameof(IsViewCoupled), couplingManager, IsViewCoupled, value, description));

                couplingManager.IsViewCoupled = value;
            }
        }

        public bool IsMotionAxisCoupled
        {
            get => couplingManager.IsMotionAxisCoupled;
            set
            {
                var description = value
                    ? ShapeComparison_Module_Strings.Desc_Undo_MotionAxisCoupled
                    : ShapeComparison_Module_Strings.Descr_Undo_MotionAxisDecoupled;

                undoService.AddAction(new PropertyChangedAction(nameof(IsMotionAxisCoupled), couplingManager, IsMotionAxisCoupled, value, description));

                couplingManager.IsMotionAxisCoupled = value;
            }
        }

        public bool IsColorBandAxisCoupled
        {
            get => couplingManager.IsColorBandAxisCoupled;
            set
            {

                var description = value
                    ? ShapeComparison_Module_Strings.Descr_Undo_ColorAxisCoupled
                    : ShapeComparison_Module_Strings.Descr_Undo_ColorAxisDecoupled;

                undoService.AddAction(new PropertyChangedAction(nameof(IsColorBandAxisCoupled), couplingManager, IsColorBandAxisCoupled, value, description));

                couplingManager.IsColorBandAxisCoupled = value;
            }
        }

        public bool IsClockCoupled
        {
            get => couplingManager.IsClockCoupled;
            set
            {
                var description = value
                    ? ShapeComparison_Module_Strings.Descr_Undo_PhaseCoupled
                    : ShapeComparison_Module_Strings.Descr_Undo_PhaseDecoupled;

                undoService.AddAction(new PropertyChangedAction(nameof(IsClockCoupled), couplingManager, IsClockCoupled, value, description));

                couplingManager.IsClockCoupled = value;
            }
        }

        public double ClockPhaseOffset
        {
            get => couplingManager.ClockPhaseOffset;
            set
            {
                // Unlike the flags, one description is used whether the offset rises or falls.
                undoService.AddAction(new PropertyChangedAction(nameof(ClockPhaseOffset), couplingManager, ClockPhaseOffset, value, ShapeComparison_Module_Strings.Descr_Undo_PhaseOffsetChanged));

                couplingManager.ClockPhaseOffset = value;
            }
        }
    }
}

/*
 * Wires the shape comparison feature into the application when it is licensed. Its dependencies
 * arrive through MEF imports, so Initialize may only run after composition has set them.
 * Initialize checks the basic framework license, then registers the document factory, the
 * new-project and add-to-new commands, the file loader and the workbook persister. Without the
 * shape comparison license, none of these is registered and an error is logged.
 */
using System.ComponentModel.Composition;
using NorleZo.ApplicationFramework.UI.Wpf.docking;
using NorleZo.ArtemiSuite.Commands;
using NorleZo.ArtemiSuite.Shared.Module;
using NorleZo.ArtemiSuite.Shared.Module.Commands;

namespace NorleZo.ArtemiSuite.ShapeComparison.Module
{
    [Export(typeof(IModule))]
    public class ShapeComparisonModule : ModuleBase
    {
        #region ImportsExports


        [Import]
        private ICommandManager commandManager;

        [Import]
        private ILicenseQuery licenseQuery;

        [Import]
        private IDocumentManager documentManager;

        [Import]
        private IDocumentCreation documentCreation;

        [Import]
        private ShapeComparisonDocumentFactory shapeComparisonFactory;

        [Import]
        private IFocusService focusService;

        [Import]
        private IFileLoadManager fileLoadManager;

        /// <summary>
        /// AllowDefault lets composition succeed without a registry; the field can then be null,
        /// which is why Initialize uses a null-conditional call on it.
        /// </summary>
        [Import(AllowDefault = true)]
        private IWorkbookPersistenceRegistry persistenceRegistry;
        #endregion

        #region ModuleBase

        public override string FriendlyName => Properties.ShapeComparison_Module_Strings.ShapeComparison_DocumentName;

        public override void Initialize()
        {
            // The basic framework license is checked before the feature license.
            licenseQuery.Validate(ProductCode.ASM_00_BasicFramework);
            if (licenseQuery.IsLicensed(ProductCode.ASM_41_ShapeComparison))
            {
                documentCreation.RegisterFactory(shapeComparisonFactory);
                // The factory is registered for document creation first and is then shared by both
                // commands and by the loader.
                commandManager.RegisterCommand(SharedCommands.ShapeComparison_NewProject, new NewDocumentCommand(documentManager, shapeComparisonFactory, null));
                commandManager.RegisterCommand(SharedCommands.ShapeComparison_AddToNew, new AddFileSystemItemToNewCommand(focusService, documentManager, shapeComparisonFactory));
                fileLoadManager.RegisterLoader(new ShapeComparisonDocumentFileLoader(shapeComparisonFactory));
                persistenceRegistry?.RegisterDocumentPersister(new ShapeComparisonWorkbookDocumentPersister());
            }
            else
            {
                // In this branch the shape comparison commands stay unregistered.
                Log.Error(licenseQuery.NotLicensedMessage(ProductCode.ASM_41_ShapeComparison));
            }
        }

        #endregion
    }
}

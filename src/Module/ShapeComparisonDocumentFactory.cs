/*
 * Builds shape comparison document contents in three ways: an empty document with a given name, a
 * document seeded from a selection of file system items, or a document opened from a saved project
 * file. The item selection is narrowed to files whose paths are valid shape tables or operating
 * deflection shapes. A saved project is recognised only by its file existing and by its extension.
 * The class is exported through MEF so the module can import it and register it for document
 * creation, commands and file loading.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using NorleZo.ApplicationFramework.FileSystem;
using NorleZo.ArtemiSuite.Shared.Module;
using NorleZo.ArtemiSuite.ShapeComparison.Views;
using NorleZo.Globalization;
using NorleZo.StaticResources;
using NorleZo.StaticResources.UI;

namespace NorleZo.ArtemiSuite.ShapeComparison.Module
{
    [Export(typeof(ShapeComparisonDocumentFactory))]
    public class ShapeComparisonDocumentFactory : MultiDocumentFactory<ShapeComparisonDocumentContent>, IHelpTopicIdProvider
    {
        #region PublicMethods

        #region IHelpTopicIdProvider

        /// <summary>
        /// Names the help topic shown for this document type.
        /// </summary>
        public HelpTopic HelpTopicId => HelpTopic.ShapeComparison;
        #endregion

        #endregion

        #region ProtectedMethods

        /// <summary>
        /// Builds the factory id, type name, description and the 16 and 48 pixel icons from the
        /// module's string resources and image sources.
        /// </summary>
        protected override DocumentMetadata getMetadata()
        {
            return new DocumentMetadata(Properties.ShapeComparison_Module_Strings.dnt_ShapeComparison_FactoryId, Properties.ShapeComparison_Module_Strings.ShapeComparison_DocumentType,
                Properties.ShapeComparison_Module_Strings.ShapeComparison_Description, ImageSources.ShapeComparison_16, ImageSources.ShapeComparison_48);
        }

        protected override ShapeComparisonDocumentContent onCreateNew(string documentName) => new ShapeComparisonDocumentContent(documentName);

        public override bool CanCreateFrom(object content)
        {
            // True when at least one item's path is a shape table or operating deflection shape
            // file; the other items do not block creation.
            return content is IEnumerable<IFileSystemItem> items && items.Any(i => i.FullPath.IsValidFile(FileTypes.ShapeTable) || i.FullPath.IsValidFile(FileTypes.OperatingDeflectionShape));
        }

        protected override ShapeComparisonDocumentContent onCreateNew(string newDocumentName, object content)
        {
            if (content is IEnumerable<IFileSystemItem> items)
            {
                // Folders are dropped first, then other file types: a folder, a text file and one
                // shape table yield one path.
                var validItems = items.Where(i => i.IsFile).ToList();
                return new ShapeComparisonDocumentContent(
                    newDocumentName,
                    validItems.Where(file => file.FullPath.IsValidFile(FileTypes.ShapeTable) || 
                                             file.FullPath.IsValidFile(FileTypes.OperatingDeflectionShape))
                        .Select(file => file.FullPath));
            }

            // A ready content object is returned as the same instance.
            if (content is ShapeComparisonDocumentContent existingContent)
                return existingContent;
            
            // Content of any other kind is left to the base factory.
            return base.onCreateNew(newDocumentName, content);
        }

        public override bool CanOpenFile(string filePath)
        {
            // The extension match ignores case, so an upper-case extension is accepted.
            return File.Exists(filePath) &&
                   FileTypes.ShapeComparison.Extension.Equals(Path.GetExtension(filePath),
                       System.StringComparison.InvariantCultureIgnoreCase);
        }

        protected override ShapeComparisonDocumentContent onOpenFile(string filePath)
        {
            // The document takes the file name with its extension as its name.
            return new ShapeComparisonDocumentContent(Path.GetFileName(filePath), filePath);
        }
        #endregion
    }
}

/*
 * Registers the shape comparison project type with the file loading system, passing the factory
 * together with the dialog filter text and the starred extension pattern.
 */
using NorleZo.ArtemiSuite.Shared.Module;
using NorleZo.StaticResources;

namespace NorleZo.ArtemiSuite.ShapeComparison.Module
{
    internal class ShapeComparisonDocumentFileLoader : DocumentFileLoader
    {
        #region Construction and destruction

        public ShapeComparisonDocumentFileLoader(IDocumentFactory documentFactory)
            : base(documentFactory, FileTypes.ShapeComparison.FilterText, FileTypes.ShapeComparison.StarredExtension)
        {
        }
        #endregion
    }
}

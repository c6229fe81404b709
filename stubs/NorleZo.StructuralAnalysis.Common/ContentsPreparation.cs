// Stand-in for the host suite's content factory for 3-D model contents: a content with a new
// graphic that shows the given model (slot 0) and skeleton (slot 1).
using NorleZo.Presentation.Contents.ThreeDModelContent;
using NorleZo.ThreeDModel;

namespace NorleZo.StructuralAnalysis.Common;

public static class ContentsPreparation
{
    public static ThreeDModelContent GetModelContent(ThreeDModel.ThreeDModel model, ThreeDSkeleton skeleton, string infoText)
    {
        var graphic = new ThreeDGraphic();
        graphic.DataSources.Set(0, model);
        graphic.DataSources.Set(1, skeleton);
        return new ThreeDModelContent { ThreeDGraphic = graphic, InfoText = infoText };
    }
}

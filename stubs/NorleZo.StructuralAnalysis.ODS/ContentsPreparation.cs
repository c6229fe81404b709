// Stand-in for the host suite's content factory for shape tables and MAC bar graphs: empty
// contents with the given info text and layout id.
using NorleZo.Presentation.Contents.ShapeTableContent;
using NorleZo.Presentation.Contents.ThreeDBargraphContent;

namespace NorleZo.StructuralAnalysis.ODS;

public static class ContentsPreparation
{
    public static ShapeTableContent GetShapeTableContent(string infoText, string layoutId)
    {
        var content = new ShapeTableContent { InfoText = infoText };
        content.SetLayoutId(layoutId);
        return content;
    }

    public static ThreeDBargraphContent GetBargraphContent(string infoText, string layoutId)
    {
        var content = new ThreeDBargraphContent { InfoText = infoText };
        content.SetLayoutId(layoutId);
        return content;
    }
}

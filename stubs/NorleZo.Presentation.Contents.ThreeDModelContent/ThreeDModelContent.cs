// Stand-in for the host suite's 3-D model content: holds the graphic it shows.
using NorleZo.Presentation.Contract;
using NorleZo.ThreeDModel;

namespace NorleZo.Presentation.Contents.ThreeDModelContent;

public class ThreeDModelContent : Content
{
    public ThreeDGraphic ThreeDGraphic { get; set; }
}

public class ThreeDModelContentViewModel(ThreeDModelContent content) : IContentViewModel<ThreeDModelContent>
{
    public ThreeDModelContent Content { get; } = content;
}

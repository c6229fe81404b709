// Stand-in for the host suite's content base class: a content placed by layout id, with the
// text shown while it has nothing to show. Holds what it is given.
namespace NorleZo.Presentation.Contents;

public abstract class Content : IContent
{
    public string LayoutId { get; private set; }

    public string InfoText { get; set; }

    public void SetLayoutId(string layoutId) => LayoutId = layoutId;
}

// Stand-in for the host suite's content view model contract: the view model that the presenter
// shows for one content.
namespace NorleZo.Presentation.Contract;

public interface IContentViewModel<out T> where T : IContent
{
    T Content { get; }
}

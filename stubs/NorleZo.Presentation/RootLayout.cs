// Stand-in for the host suite's page layout: a grid of containers, each naming the content
// (by layout id) it shows. Holds what it is given.
using System.Collections.Generic;

namespace NorleZo.Presentation;

public class RootLayout
{
    private readonly List<LayoutedContainer<GridLayoutParams>> children = new();

    public int Columns { get; set; } = 1;

    public IReadOnlyList<LayoutedContainer<GridLayoutParams>> Children => children;

    public LayoutedContainer<GridLayoutParams> AddContainer()
    {
        var container = new LayoutedContainer<GridLayoutParams>(new GridLayoutParams());
        children.Add(container);
        return container;
    }
}

public class LayoutedContainer<TLayoutParams>(TLayoutParams parentLayoutParams)
{
    public TLayoutParams ParentLayoutParams { get; } = parentLayoutParams;
    public string LayoutId { get; set; }
}

public class GridLayoutParams
{
    public int Row { get; set; }
    public int Column { get; set; }
    public int ColumnSpan { get; set; } = 1;
}

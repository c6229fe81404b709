// Stand-ins for the host suite's document creation and file loading services, exported with MEF:
// they keep what is registered; not the real shell.
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace NorleZo.ArtemiSuite.Shared.Module;

public interface IDocumentCreation
{
    void RegisterFactory(IDocumentFactory factory);
}

public interface IFileLoadManager
{
    void RegisterLoader(DocumentFileLoader loader);
}

[Export(typeof(IDocumentCreation))]
public sealed class HostDocumentCreation : IDocumentCreation
{
    private readonly List<IDocumentFactory> factories = new List<IDocumentFactory>();

    public IReadOnlyList<IDocumentFactory> Factories => factories;

    public void RegisterFactory(IDocumentFactory factory) => factories.Add(factory);
}

[Export(typeof(IFileLoadManager))]
public sealed class HostFileLoadManager : IFileLoadManager
{
    private readonly List<DocumentFileLoader> loaders = new List<DocumentFileLoader>();

    public IReadOnlyList<DocumentFileLoader> Loaders => loaders;

    public void RegisterLoader(DocumentFileLoader loader) => loaders.Add(loader);
}

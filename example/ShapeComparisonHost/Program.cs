// Example host: does the suite's part for the module and no more. It composes the module's
// assembly with the host stand-ins of stubs/ through MEF, calls Initialize on every IModule and
// prints what happened. The module is WPF, so this runs on Windows only.
using System;
using System.ComponentModel.Composition.Hosting;
using NorleZo.ArtemiSuite.ShapeComparison.Module;
using NorleZo.ArtemiSuite.Shared.Module;

using var catalog = new AggregateCatalog(
    new AssemblyCatalog(typeof(ShapeComparisonModule).Assembly),
    new AssemblyCatalog(typeof(IModule).Assembly));
using var container = new CompositionContainer(catalog);

foreach (var module in container.GetExportedValues<IModule>())
{
    Console.WriteLine($"Composed module: {module.FriendlyName}");
    try
    {
        module.Initialize();
        Console.WriteLine("Initialized.");
    }
    catch (Exception e)
    {
        Console.WriteLine($"Initialize failed: {e.Message}");
    }
}

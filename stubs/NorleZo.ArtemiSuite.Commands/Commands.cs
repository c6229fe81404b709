// Stand-in for the host suite's command registry, exported with MEF: it keeps the registered
// commands by id; not the real menu and toolbar system.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace NorleZo.ArtemiSuite.Commands;

/// <summary>Ids of the commands the host places in its menus.</summary>
public static class SharedCommands
{
    public const string ShapeComparison_NewProject = "ShapeComparison_NewProject";
    public const string ShapeComparison_AddToNew = "ShapeComparison_AddToNew";
}

public interface ICommandManager
{
    void RegisterCommand(string id, ICommand command);
}

[Export(typeof(ICommandManager))]
public sealed class HostCommandManager : ICommandManager
{
    private readonly Dictionary<string, ICommand> commands = new Dictionary<string, ICommand>();

    public IReadOnlyDictionary<string, ICommand> Commands => commands;

    /// <summary>A later registration under the same id replaces the earlier one.</summary>
    public void RegisterCommand(string id, ICommand command) => commands[id] = command;
}

// The host's part for the hosted starts: plays the IDE for the action and at start for the
// culture, and the build engine for the build step.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Compile;
using JetBrains.Application.DataContext;
using JetBrains.Application.I18n;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.Impl;
using JetBrains.ProjectModel.Platforms;
using JetBrains.ProjectModel.Properties.CSharp;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;
using OperatorsResolveCacheGenerator.BuildScript;
using OperatorsResolveCacheGenerator.Internal.Actions;
using OperatorsResolveCacheGenerator.Resources;

namespace HostExample
{
  internal static class Program
  {
    private static void Main(string[] args)
    {
      // The first argument picks the mode; with no arguments FirstOrDefault gives null, which
      // falls through to the usage text.
      switch (args.FirstOrDefault())
      {
        case "action":
          // The project path is optional: with only "action" given, Skip(1).FirstOrDefault yields
          // null and RunAction builds a solution with no project.
          RunAction(args.Skip(1).FirstOrDefault());
          break;
        case "build-step":
          // Only top-level files of the folder whose names end in .dll or .exe count as built
          // assemblies, since GetFiles without a search option does not look into subfolders.
          var assemblies = Directory.GetFiles(args[1]).Where(file => file.EndsWith(".dll") || file.EndsWith(".exe"));
          foreach (var file in GenerateAppConfig.Run(new AllAssembliesOnEverything(assemblies), new ProductHomeDirArtifact(args[2])))
            Console.WriteLine(file.Path);
          break;
        case "choice":
          // Sets the host's culture context, which holds none until it is set, from the current
          // culture before Strings.Choice is called.
          CultureContextComponent.Instance.Change.SetValue(new CultureContext(CultureInfo.CurrentCulture));
          // Each argument after the format is parsed by decimal.Parse with the current culture, so
          // "1,5" and "1.5" read differently by culture, and text that is not a number throws
          // FormatException before anything is printed.
          Console.WriteLine(Strings.Choice(args[1], args.Skip(2).Select(number => (object) decimal.Parse(number)).ToArray()));
          break;
        default:
          Console.WriteLine("usage: HostExample action [project-path] | build-step <assemblies-folder> <home-folder> | choice <format> <number>...");
          break;
      }
    }

    /// <summary>
    /// Like the IDE: a solution, with a C# project at the path when one is given, goes into the data
    /// context; the action runs only when Update enables it.
    /// </summary>
    private static void RunAction(string projectPath)
    {
      // The write lock is held for the whole sequence, through solution creation, project addition
      // and the action's Update and Execute, and is released when the using block ends.
      using (WriteLockCookie.Create())
      {
        var solution = Shell.Instance.GetComponent<SolutionManagerImpl>().CreateSolution(SolutionLocation.CreateBySolutionFilePath(FileSystemPath.Parse("HostExample.sln").ToVirtualFileSystemPath()));
        // The solution always goes into the context under SOLUTION; PROJECT is added only when a
        // path was given, so without one the action sees no project.
        var values = new Dictionary<object, object> { { ProjectModelDataConstants.SOLUTION, solution } };
        if (projectPath != null)
        {
          // The project gets exactly one target framework, the highest .NET Framework platform
          // that PlatformManager reports, because the properties receive a one-element array.
          var targetFrameworkId = Shell.Instance.GetComponent<PlatformManager>().GetHighestNetFrameworkCompilePlatform().TargetFrameworkId;
          var properties = CSharpProjectPropertiesFactory.CreateCSharpProjectProperties(new[] { targetFrameworkId });
          values[ProjectModelDataConstants.PROJECT] = solution.AddProjectFromLocation(properties, FileSystemPath.Parse(projectPath).ToVirtualFileSystemPath(), Guid.NewGuid());
        }
        var context = new DataContext(values);
        var action = new GenerateOperatorsResolveCacheAction();
        // Update is asked first with a fresh presentation and no next-update delegate; its result
        // alone decides whether Execute runs.
        var enabled = action.Update(context, new ActionPresentation(), null);
        Console.WriteLine("Generate Operators Resolve Cache: " + (enabled ? "enabled" : "disabled"));
        if (enabled)
          action.Execute(context, null);
      }
    }
  }
}

/*
 * Console entry point. It builds a solution with one C# project that targets the highest .NET
 * Framework compile platform and references mscorlib, writes the generated operator cache from
 * that project's primary module to a text file, and finally closes the solution.
 */
using System;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Impl;
using JetBrains.ProjectModel.impl;
using JetBrains.ProjectModel.Platforms;
using JetBrains.ProjectModel.Properties.CSharp;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;
using OperatorsResolveCacheGenerator.CSharp;
using JetBrains.Diagnostics;
using JetBrains.ReSharper.Feature.Services.Daemon;
using JetBrains.ReSharper.Feature.Services.ExternalSources;
using JetBrains.Threading;

namespace OperatorsResolveCacheGenerator
{
  internal class Program
  {
    private static void Main(string[] args) {
      // Any command-line arguments are replaced, so the output always goes to the relative path
      // File.txt.
      args = new[] { @"File.txt" };

        // The whole of Do, including setup, generation and closing, runs as one action named after
        // the tool.
        ReentrancyGuard.Current.Execute("OperatorsResolveCacheGenerator", () => Do(args));
    }

    static void Do(string[] args)
      {
          SolutionManagerImpl solutionManager;
          SolutionElement solution;
          // Creating the solution and adding the project and its reference all change the project
          // model, so they run while this write lock is held.
          using (WriteLockCookie.Create())
          {
              solutionManager = Shell.Instance.GetComponent<SolutionManagerImpl>();
              solution = solutionManager.CreateSolution(SolutionLocation.CreateBySolutionFilePath(FileSystemPath.Parse(@"C:\XXX\test.sln").ToVirtualFileSystemPath()));
              try
              {
                  var platformManager = Shell.Instance.GetComponent<PlatformManager>();
                  // NotNull throws if no .NET Framework compile platform is available, and this
                  // happens before any project is added.
                  var targetFrameworkId = platformManager.GetHighestNetFrameworkCompilePlatform().NotNull().TargetFrameworkId;

                  var properties = CSharpProjectPropertiesFactory.CreateCSharpProjectProperties(new[] { targetFrameworkId });
                  var project = solution.AddProjectFromLocation(properties, FileSystemPath.Parse(@"C:\XXX\testproj.csproj").ToVirtualFileSystemPath(), Guid.NewGuid());

                  // The mscorlib reference gives the module a core library against which the
                  // predefined types can be resolved.
                  var projectToModuleReference = ProjectToAssemblyReference.CreateFromLocation(project,
                      FileSystemPath.Parse("mscorlib").ToVirtualFileSystemPath(), null);
                  ((ProjectImpl)project).DoAddReference(projectToModuleReference);


                  var cSharpOperatorsResolveCacheGenerator = new CSharpOperatorsResolveCacheGenerator(solution.PsiModules().GetPrimaryPsiModule(project,
                      project.GetSingleTargetFrameworkId()).NotNull());

                  cSharpOperatorsResolveCacheGenerator.GenerateFile(FileSystemPath.Parse(args[0]));
              }
              finally
              {
                  // Closing changes the project model too, so it also runs under the write lock, and
                  // when generation throws.
                  solutionManager.CloseSolution(solution);
              }
          }
      }
  }
}

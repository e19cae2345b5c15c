/*
 * Drives the generator as the IDE and the build do. TestHost opens a solution with one C# project
 * through shell components, and GeneratorTests shares it. The action tests build DataContexts with
 * and without a project or a solution, check Update and Execute, and read the .txt file that
 * Execute leaves in a redirected temp folder. Further tests run the build step that writes the app
 * config with binding redirects, and check Strings.Choice plural forms under a set culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Compile;
using JetBrains.Application.DataContext;
using JetBrains.Application.I18n;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.Impl;
using JetBrains.ProjectModel.impl;
using JetBrains.ProjectModel.Platforms;
using JetBrains.ProjectModel.Properties.CSharp;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;
using OperatorsResolveCacheGenerator.BuildScript;
using OperatorsResolveCacheGenerator.Internal.Actions;
using OperatorsResolveCacheGenerator.Resources;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Does the host's part: opens a solution with a C# project, as the IDE does.
  /// </summary>
  internal static class TestHost
  {
    public static (SolutionElement Solution, IProject Project) OpenProject()
    {
      // Shell.Instance keeps one instance per component type, so every call shares the same
      // solution manager and platform manager.
      var solution = Shell.Instance.GetComponent<SolutionManagerImpl>().CreateSolution(SolutionLocation.CreateBySolutionFilePath(FileSystemPath.Parse("test.sln").ToVirtualFileSystemPath()));
      var targetFrameworkId = Shell.Instance.GetComponent<PlatformManager>().GetHighestNetFrameworkCompilePlatform().TargetFrameworkId;
      var properties = CSharpProjectPropertiesFactory.CreateCSharpProjectProperties(new[] { targetFrameworkId });
      // A new Guid for each call keeps the projects distinct when several tests open one.
      return (solution, solution.AddProjectFromLocation(properties, FileSystemPath.Parse("test.csproj").ToVirtualFileSystemPath(), Guid.NewGuid()));
    }
  }

  public class HostedJobTests
  {
    [Fact]
    public void ActionIsEnabledWithAProjectAndGeneratesIntoATemporaryTxtFile()
    {
      // Pointing TMPDIR at a fresh folder makes the generated temp file the only .txt there, which
      // Assert.Single then relies on.
      var temp = Directory.CreateTempSubdirectory().FullName;
      var previousTemp = Environment.GetEnvironmentVariable("TMPDIR");
      Environment.SetEnvironmentVariable("TMPDIR", temp);
      Environment.SetEnvironmentVariable("BROWSER", "true");
      var (solution, project) = TestHost.OpenProject();
      var action = new GenerateOperatorsResolveCacheAction();
      var withoutProject = new DataContext(new Dictionary<object, object> { { ProjectModelDataConstants.SOLUTION, solution } });
      var context = new DataContext(new Dictionary<object, object> { { ProjectModelDataConstants.SOLUTION, solution }, { ProjectModelDataConstants.PROJECT, project } });
      try
      {
        // Without a PROJECT entry, Update reports the action as disabled.
        Assert.False(action.Update(withoutProject, new ActionPresentation(), null));
        Assert.True(action.Update(context, new ActionPresentation(), null));
        action.Execute(context, null);
      }
      finally
      {
        // TMPDIR is restored in finally, so later tests see the original temp folder even if
        // Execute throws.
        Environment.SetEnvironmentVariable("TMPDIR", previousTemp);
      }

      var text = File.ReadAllText(Assert.Single(Directory.GetFiles(temp, "*.txt")));
      // Checks the same int + long resolution that GeneratorTests checks directly, here as written
      // by the action.
      Assert.Contains("      result[new Pair<string, string>(\"int\", \"long\")] = new Pair<string, string>(\"long\", \"long\");", text);
      Assert.DoesNotContain("_MARKER$", text);
    }

    [Fact]
    public void ExecuteWithoutASolutionThrowsNamingIt()
    {
      var (_, project) = TestHost.OpenProject();
      var context = new DataContext(new Dictionary<object, object> { { ProjectModelDataConstants.PROJECT, project } });
      var error = Assert.Throws<InvalidOperationException>(() => new GenerateOperatorsResolveCacheAction().Execute(context, null));
      // The message is the source text of the checked expression, which Assertion.NotNull captures
      // through CallerArgumentExpression.
      Assert.Equal("context.GetData(ProjectModelDataConstants.SOLUTION)", error.Message);
    }

    [Fact]
    public void BuildStepRedirectsEachReferencedAssemblyThatTheBuildProduced()
    {
      var home = Directory.CreateTempSubdirectory().FullName;
      // Treats every dll in the test output folder as produced by the build.
      var produced = new AllAssembliesOnEverything(Directory.GetFiles(AppContext.BaseDirectory, "*.dll"));
      var file = Assert.Single(GenerateAppConfig.Run(produced, new ProductHomeDirArtifact(home)));

      Assert.Equal(Path.Combine(home, "OperatorsResolveCacheGenerator.dll.config"), file.Path);
      XNamespace ns = "urn:schemas-microsoft-com:asm.v1";
      // Exactly one dependentAssembly is expected: the Stubs assembly's.
      var redirect = Assert.Single(XDocument.Load(file.Path).Descendants(ns + "dependentAssembly"));
      var version = typeof(Shell).Assembly.GetName().Version;
      Assert.Equal("Stubs", redirect.Element(ns + "assemblyIdentity").Attribute("name").Value);
      Assert.Equal("0.0.0.0-" + version, redirect.Element(ns + "bindingRedirect").Attribute("oldVersion").Value);
      Assert.Equal(version.ToString(), redirect.Element(ns + "bindingRedirect").Attribute("newVersion").Value);
    }

    [Fact]
    public void ChoiceTakesTheFormForTheNumberInTheHostCulture()
    {
      // The culture is set process-wide. "{0:file|files}" takes the singular form for 1, while
      // "{1:item|items}" takes the plural form for 5.
      CultureContextComponent.Instance.Change.SetValue(new CultureContext(CultureInfo.InvariantCulture));
      Assert.Equal("1 file", Strings.Choice("{0} {0:file|files}", 1));
      Assert.Equal("2 of 5 items", Strings.Choice("{0} of {1} {1:item|items}", 2, 5));
    }

    [Fact]
    public void ChoiceWithoutACultureGivesQuestionMarks()
    {
      CultureContextComponent.Instance.Change.SetValue(null);
      // With no culture set, Choice gives "???" in place of the formatted text.
      Assert.Equal("???", Strings.Choice("{0} {0:file|files}", 1));
    }
  }
}

// Stand-in for the host platform's project model: solutions, projects, platforms and the PSI
// module of a project for one target framework.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.impl;
using JetBrains.ProjectModel.Impl;
using JetBrains.ProjectModel.Properties.CSharp;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ProjectModel
{
  public interface ISolution
  {
  }

  public interface IProject
  {
    TargetFrameworkId GetSingleTargetFrameworkId();
  }

  public class SolutionLocation
  {
    private readonly VirtualFileSystemPath myPath;

    private SolutionLocation(VirtualFileSystemPath path)
    {
      myPath = path;
    }

    public static SolutionLocation CreateBySolutionFilePath(VirtualFileSystemPath path)
    {
      return new SolutionLocation(path);
    }
  }

  public class ProjectToAssemblyReference
  {
    private readonly VirtualFileSystemPath myLocation;
    private readonly TargetFrameworkId myTargetFrameworkId;

    private ProjectToAssemblyReference(VirtualFileSystemPath location, TargetFrameworkId targetFrameworkId)
    {
      myLocation = location;
      myTargetFrameworkId = targetFrameworkId;
    }

    /// <summary>
    /// A reference to the assembly at the location, for one framework or, with null, for all.
    /// </summary>
    public static ProjectToAssemblyReference CreateFromLocation(IProject project, VirtualFileSystemPath location, TargetFrameworkId targetFrameworkId)
    {
      return new ProjectToAssemblyReference(location, targetFrameworkId);
    }
  }
}

namespace JetBrains.ProjectModel.impl
{
  public class SolutionElement : ISolution
  {
    private readonly SolutionLocation myLocation;

    internal SolutionElement(SolutionLocation location)
    {
      myLocation = location;
    }

    public IProject AddProjectFromLocation(CSharpProjectProperties properties, VirtualFileSystemPath location, Guid guid)
    {
      return new ProjectImpl(this, properties);
    }
  }
}

namespace JetBrains.ProjectModel.Impl
{
  public class SolutionManagerImpl
  {
    private readonly List<SolutionElement> mySolutions = new List<SolutionElement>();

    public SolutionElement CreateSolution(SolutionLocation location)
    {
      var solution = new SolutionElement(location);
      mySolutions.Add(solution);
      return solution;
    }

    public void CloseSolution(ISolution solution)
    {
      mySolutions.Remove((SolutionElement) solution);
    }
  }

  public class ProjectImpl : IProject
  {
    private readonly List<ProjectToAssemblyReference> myReferences = new List<ProjectToAssemblyReference>();
    private readonly CSharpProjectProperties myProperties;

    internal ProjectImpl(ISolution solution, CSharpProjectProperties properties)
    {
      Solution = solution;
      myProperties = properties;
    }

    internal ISolution Solution { get; }

    public TargetFrameworkId GetSingleTargetFrameworkId()
    {
      return myProperties.TargetFrameworkIds.Single();
    }

    public void DoAddReference(ProjectToAssemblyReference reference)
    {
      myReferences.Add(reference);
    }
  }
}

namespace JetBrains.ProjectModel.Platforms
{
  public record PlatformInfo(TargetFrameworkId TargetFrameworkId);

  public class PlatformManager
  {
    private readonly PlatformInfo[] myPlatforms =
    {
      new PlatformInfo(new TargetFrameworkId(".NETFramework", new Version(4, 7, 2))),
      new PlatformInfo(new TargetFrameworkId(".NETFramework", new Version(4, 8))),
      new PlatformInfo(new TargetFrameworkId(".NETCoreApp", new Version(10, 0)))
    };

    public PlatformInfo GetHighestNetFrameworkCompilePlatform()
    {
      return myPlatforms.Where(platform => platform.TargetFrameworkId.IsNetFramework).MaxBy(platform => platform.TargetFrameworkId.Version);
    }
  }
}

namespace JetBrains.ProjectModel.Properties.CSharp
{
  public class CSharpProjectProperties
  {
    internal CSharpProjectProperties(TargetFrameworkId[] targetFrameworkIds)
    {
      TargetFrameworkIds = targetFrameworkIds;
    }

    internal TargetFrameworkId[] TargetFrameworkIds { get; }
  }

  public static class CSharpProjectPropertiesFactory
  {
    public static CSharpProjectProperties CreateCSharpProjectProperties(TargetFrameworkId[] targetFrameworkIds)
    {
      return new CSharpProjectProperties(targetFrameworkIds);
    }
  }
}

namespace JetBrains.ReSharper.Psi.Modules
{
  public interface IPsiModule
  {
    TargetFrameworkId TargetFrameworkId { get; }
    ISolution GetSolution();
    PredefinedType GetPredefinedType();
  }

  public class PsiModules
  {
    private readonly ISolution mySolution;

    internal PsiModules(ISolution solution)
    {
      mySolution = solution;
    }

    /// <summary>
    /// The project's module for the framework; null when the project is not in this solution or
    /// does not target that framework.
    /// </summary>
    public IPsiModule GetPrimaryPsiModule(IProject project, TargetFrameworkId targetFrameworkId)
    {
      if (((ProjectImpl) project).Solution != mySolution || !project.GetSingleTargetFrameworkId().Equals(targetFrameworkId))
        return null;
      return new PsiProjectModule(mySolution, targetFrameworkId);
    }

    private class PsiProjectModule : IPsiModule
    {
      private readonly ISolution mySolution;

      public PsiProjectModule(ISolution solution, TargetFrameworkId targetFrameworkId)
      {
        mySolution = solution;
        TargetFrameworkId = targetFrameworkId;
      }

      public TargetFrameworkId TargetFrameworkId { get; }

      public ISolution GetSolution()
      {
        return mySolution;
      }

      public PredefinedType GetPredefinedType()
      {
        return new PredefinedType(this);
      }
    }
  }

  public static class PsiModulesExtensions
  {
    public static PsiModules PsiModules(this ISolution solution)
    {
      return new PsiModules(solution);
    }
  }
}

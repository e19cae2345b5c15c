// Stand-in for the product's build engine: the artifacts that a build step takes, the file it
// hands back for packaging, and the binding-redirect app config.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using JetBrains.Application.BuildScript.Application.Plugin;
using JetBrains.Application.BuildScript.Compile;

namespace JetBrains.Build
{
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class BuildStepAttribute : Attribute
  {
  }
}

namespace JetBrains.Application.BuildScript
{
  public class ProductHomeDirArtifact
  {
    public ProductHomeDirArtifact(string directory)
    {
      Directory = directory;
    }

    internal string Directory { get; }
  }
}

namespace JetBrains.Application.BuildScript.Compile
{
  /// <summary>
  /// The assembly files that the build produced.
  /// </summary>
  public class AllAssembliesOnEverything
  {
    public AllAssembliesOnEverything(IEnumerable<string> files)
    {
      Files = files.ToList();
    }

    internal IList<string> Files { get; }
  }
}

namespace JetBrains.Application.BuildScript.Application.Plugin
{
  public class SubplatformFileForPackagingFast
  {
    public SubplatformFileForPackagingFast(string path)
    {
      Path = path;
    }

    public string Path { get; }
  }
}

namespace JetBrains.Application.BuildScript.BindingRedirects
{
  public static class BindingRedirects
  {
    /// <summary>
    /// Writes "&lt;T's assembly file&gt;.config" into the home folder: a binding redirect for each
    /// assembly that T's assembly references and the build produced, up to the version produced.
    /// </summary>
    public static SubplatformFileForPackagingFast[] GenerateAppConfigForBuildScriptClassOfThatProject<T>(AllAssembliesOnEverything all, ProductHomeDirArtifact home)
    {
      XNamespace ns = "urn:schemas-microsoft-com:asm.v1";
      var assembly = typeof(T).Assembly;
      var produced = all.Files.Select(AssemblyName.GetAssemblyName).ToList();
      var redirects = assembly.GetReferencedAssemblies()
        .Select(reference => produced.FirstOrDefault(name => name.Name == reference.Name))
        .Where(name => name != null)
        .Select(name => new XElement(ns + "dependentAssembly",
          new XElement(ns + "assemblyIdentity", new XAttribute("name", name.Name),
            name.GetPublicKeyToken()?.Length > 0 ? new XAttribute("publicKeyToken", Convert.ToHexStringLower(name.GetPublicKeyToken())) : null),
          new XElement(ns + "bindingRedirect", new XAttribute("oldVersion", "0.0.0.0-" + name.Version), new XAttribute("newVersion", name.Version))));
      var path = Path.Combine(home.Directory, Path.GetFileName(assembly.Location) + ".config");
      new XDocument(new XElement("configuration", new XElement("runtime", new XElement(ns + "assemblyBinding", redirects)))).Save(path);
      return new[] { new SubplatformFileForPackagingFast(path) };
    }
  }
}

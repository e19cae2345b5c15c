// Stand-in for the host platform's annotations, assertions, file paths, small collections and
// target framework ids: only the members that the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace JetBrains.Annotations
{
  [AttributeUsage(AttributeTargets.All)]
  public sealed class NotNullAttribute : Attribute
  {
  }
}

namespace JetBrains.Diagnostics
{
  public static class Assertion
  {
    /// <summary>
    /// Throws, with the checked expression's text as the message, when the value is null.
    /// </summary>
    public static T NotNull<T>(this T value, [CallerArgumentExpression("value")] string message = null) where T : class
    {
      if (value == null)
        throw new InvalidOperationException(message);
      return value;
    }
  }
}

namespace JetBrains.Util
{
  /// <summary>
  /// A path kept as given: a Windows-style path is never touched on disk.
  /// </summary>
  public class FileSystemPath
  {
    private FileSystemPath(string path)
    {
      FullPath = path;
    }

    public string FullPath { get; }

    public static FileSystemPath Parse(string path)
    {
      return new FileSystemPath(path);
    }

    public VirtualFileSystemPath ToVirtualFileSystemPath()
    {
      return new VirtualFileSystemPath(FullPath);
    }

    public void WriteAllText(string text)
    {
      File.WriteAllText(FullPath, text);
    }
  }

  public class VirtualFileSystemPath
  {
    private readonly string myPath;

    internal VirtualFileSystemPath(string path)
    {
      myPath = path;
    }
  }

  public static class FileSystemDefinition
  {
    /// <summary>
    /// A new empty file with the extension, in the folder or else in the system temp folder.
    /// </summary>
    public static FileSystemPath CreateTemporaryFile(FileSystemPath folder, string extension)
    {
      var path = Path.Combine(folder?.FullPath ?? Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
      File.Create(path).Dispose();
      return FileSystemPath.Parse(path);
    }
  }

  public class LocalList<T>
  {
    private readonly List<T> myItems = new List<T>();

    public void Add(T item)
    {
      myItems.Add(item);
    }

    public T[] ToArray()
    {
      return myItems.ToArray();
    }
  }
}

namespace JetBrains.Util.Dotnet.TargetFrameworkIds
{
  public record TargetFrameworkId(string Identifier, Version Version)
  {
    public bool IsNetFramework => Identifier == ".NETFramework";
  }
}

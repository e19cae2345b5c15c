// Stand-in for the host program's shell, locks, reentrancy guard and component zones: the shell
// makes one instance of each component type on first use.
using System;
using System.Collections.Generic;
using System.Threading;

namespace JetBrains.ReSharper.Resources.Shell
{
  public class Shell
  {
    private readonly Dictionary<Type, object> myComponents = new Dictionary<Type, object>();

    public static Shell Instance { get; } = new Shell();

    public T GetComponent<T>() where T : new()
    {
      lock (myComponents)
      {
        if (!myComponents.TryGetValue(typeof(T), out var component))
          myComponents[typeof(T)] = component = new T();
        return (T) component;
      }
    }
  }

  /// <summary>
  /// Holds the process-wide write lock until disposed.
  /// </summary>
  public class WriteLockCookie : IDisposable
  {
    private static readonly object ourLock = new object();

    public static WriteLockCookie Create()
    {
      Monitor.Enter(ourLock);
      return new WriteLockCookie();
    }

    public void Dispose()
    {
      Monitor.Exit(ourLock);
    }
  }
}

namespace JetBrains.Threading
{
  public class ReentrancyGuard
  {
    public static ReentrancyGuard Current { get; } = new ReentrancyGuard();

    public void Execute(string name, Action action)
    {
      action();
    }
  }
}

namespace JetBrains.Application.BuildScript.Application.Zones
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ZoneMarkerAttribute : Attribute
  {
  }

  public interface IRequire<TZone>
  {
  }

  public interface IInternalVisibilityZone
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Daemon
{
  public interface DaemonZone
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.ExternalSources
{
  public interface ExternalSourcesZone
  {
  }
}

// Stand-in for the host program's action system and data context: the host puts the values it
// holds into a data context, asks an action's Update whether it is enabled and calls Execute.
using System;
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.ProjectModel;

namespace JetBrains.Application.DataContext
{
  public class DataConstant<T>
  {
  }

  public interface IDataContext
  {
    T GetData<T>(DataConstant<T> constant) where T : class;
  }

  /// <summary>
  /// The values that the host holds, by their data constants.
  /// </summary>
  public class DataContext : IDataContext
  {
    private readonly IDictionary<object, object> myValues;

    public DataContext(IDictionary<object, object> values)
    {
      myValues = values;
    }

    public T GetData<T>(DataConstant<T> constant) where T : class
    {
      return myValues.TryGetValue(constant, out var value) ? (T) value : null;
    }
  }
}

namespace JetBrains.ProjectModel.DataContext
{
  public static class ProjectModelDataConstants
  {
    public static readonly DataConstant<ISolution> SOLUTION = new DataConstant<ISolution>();
    public static readonly DataConstant<IProject> PROJECT = new DataConstant<IProject>();
  }
}

namespace JetBrains.Application.UI.Actions
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ActionAttribute : Attribute
  {
    public ActionAttribute(string text)
    {
    }

    public int Id { get; set; }
  }
}

namespace JetBrains.Application.UI.ActionsRevised.Menu
{
  public class ActionPresentation
  {
  }

  public delegate bool DelegateUpdate();

  public delegate void DelegateExecute();

  public interface IExecutableAction
  {
    bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);
    void Execute(IDataContext context, DelegateExecute nextExecute);
  }
}

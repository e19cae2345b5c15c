// Stand-in for the host program's lifetimes, observable values, culture context, resource
// managers, plural-aware formatting and logging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using JetBrains.Application.I18n.Plurals;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Lifetimes
{
  public readonly struct Lifetime
  {
    public static readonly Lifetime Eternal = new Lifetime();
  }
}

namespace JetBrains.DataFlow
{
  public class ChangeArgs<T>
  {
    public ChangeArgs(bool hasNew, T value)
    {
      HasNew = hasNew;
      New = value;
    }

    public bool HasNew { get; }
    public T New { get; }
  }

  /// <summary>
  /// A value that tells its handlers of every change.
  /// </summary>
  public class Property<T>
  {
    private readonly List<Action<ChangeArgs<T>>> myHandlers = new List<Action<ChangeArgs<T>>>();
    private bool myHasValue;
    private T myValue;

    /// <summary>
    /// Calls the handler at once with the current value, and again on every change.
    /// </summary>
    public void Advise(Lifetime lifetime, Action<ChangeArgs<T>> handler)
    {
      myHandlers.Add(handler);
      handler(new ChangeArgs<T>(myHasValue, myValue));
    }

    public void SetValue(T value)
    {
      myHasValue = true;
      myValue = value;
      foreach (var handler in myHandlers)
        handler(new ChangeArgs<T>(true, value));
    }
  }
}

namespace JetBrains.Application.I18n
{
  /// <summary>
  /// The host's culture context: none until the host sets one.
  /// </summary>
  public class CultureContextComponent
  {
    public static CultureContextComponent Instance { get; } = new CultureContextComponent();

    public Property<CultureContext> Change { get; } = new Property<CultureContext>();
  }

  public class CultureContext
  {
    private readonly CultureInfo myCulture;

    public CultureContext(CultureInfo culture)
    {
      myCulture = culture;
    }

    public JetResourceManager CreateResourceManager(string name, Assembly assembly)
    {
      return new JetResourceManager(new ChoiceFormatter(myCulture));
    }
  }

  public class JetResourceManager
  {
    internal JetResourceManager(ChoiceFormatter choiceFormatter)
    {
      ChoiceFormatter = choiceFormatter;
    }

    public ChoiceFormatter ChoiceFormatter { get; }
  }

  /// <summary>
  /// The resource manager while no culture is set: it has no formatter.
  /// </summary>
  public class ErrorJetResourceManager : JetResourceManager
  {
    public static readonly ErrorJetResourceManager Instance = new ErrorJetResourceManager();

    private ErrorJetResourceManager() : base(null)
    {
    }
  }
}

namespace JetBrains.Application.I18n.Plurals
{
  /// <summary>
  /// Formats for the culture; a format item whose format holds '|', such as {0:file|files}, takes
  /// the first form for the number 1 and the second for any other number.
  /// </summary>
  public class ChoiceFormatter : IFormatProvider, ICustomFormatter
  {
    private readonly CultureInfo myCulture;

    public ChoiceFormatter(CultureInfo culture)
    {
      myCulture = culture;
    }

    public object GetFormat(Type formatType)
    {
      return formatType == typeof(ICustomFormatter) ? this : myCulture.GetFormat(formatType);
    }

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
      if (format != null && format.Contains('|'))
      {
        var forms = format.Split('|');
        return Convert.ToDecimal(arg, myCulture) == 1 ? forms[0] : forms[1];
      }
      return arg is IFormattable formattable ? formattable.ToString(format, myCulture) : Convert.ToString(arg, myCulture);
    }
  }
}

namespace JetBrains.Util
{
  public interface ILogger
  {
  }
}

namespace JetBrains.Util.Logging
{
  public class Logger : ILogger
  {
    private readonly string myName;

    private Logger(string name)
    {
      myName = name;
    }

    public static ILogger GetLogger(string name)
    {
      return new Logger(name);
    }
  }
}

namespace OperatorsResolveCacheGenerator.Resources {
  using JetBrains.DataFlow;
  using JetBrains.Util;
  using JetBrains.Util.Logging;
  using JetBrains.Application.I18n;
  using System;
  using System.Reflection;
   
  using System.Diagnostics;

  [DebuggerNonUserCode]
  public static class Strings {
    private static readonly ILogger ourLog = Logger.GetLogger("OperatorsResolveCacheGenerator.Resources.Strings");
    private static Lazy<JetResourceManager> ourResourceManager = null;

    static Strings() {
      CultureContextComponent.Instance.Change.Advise(JetBrains.Lifetimes.Lifetime.Eternal, (args) => {
        var cultureContext = args.HasNew ? args.New : null;
        if (cultureContext != null)
          ourResourceManager = new Lazy<JetResourceManager>(() => cultureContext.CreateResourceManager("OperatorsResolveCacheGenerator.Resources.Strings", typeof(Strings).Assembly));
        else
          ourResourceManager = null;
      });
    }

      [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
      public static JetResourceManager ResourceManager
      {
          get
          {
              var resourceManager = ourResourceManager;
              return resourceManager != null ? resourceManager.Value : ErrorJetResourceManager.Instance;
          }
      }

#pragma warning disable 1591

    public static string Choice(string format, params object[] args) {
      JetBrains.Application.I18n.Plurals.ChoiceFormatter formatter = ResourceManager.ChoiceFormatter;
      return formatter != null ? string.Format(formatter, format, args) : "???";
    }
  }
}

/*
 * Build step that produces an app config with binding redirects for this build-script project. It
 * passes every assembly and the product home directory to the BindingRedirects generator, keyed by
 * this class.
 */
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application.Plugin;
using JetBrains.Application.BuildScript.BindingRedirects;
using JetBrains.Application.BuildScript.Compile;
using JetBrains.Build;

namespace OperatorsResolveCacheGenerator.BuildScript
{
  public class GenerateAppConfig
  {
    [BuildStep]
    public static SubplatformFileForPackagingFast[] Run(AllAssembliesOnEverything allass, ProductHomeDirArtifact homedir)
    {
      return BindingRedirects.GenerateAppConfigForBuildScriptClassOfThatProject<GenerateAppConfig>(allass, homedir);
    }
  }
}

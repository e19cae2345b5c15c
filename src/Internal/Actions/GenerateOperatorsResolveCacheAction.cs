/*
 * Adds an IDE action that generates the C# operator resolve cache for the project in the current
 * data context. It writes the text to a temporary .txt file and then opens that file with the
 * shell's default handler.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.Util;
using OperatorsResolveCacheGenerator.CSharp;
using JetBrains.Diagnostics;
using JetBrains.ReSharper.Psi.Modules;

namespace OperatorsResolveCacheGenerator.Internal.Actions
{
  [ActionAttribute("Generate Operators Resolve Cache", Id = 6593)]
  public class GenerateOperatorsResolveCacheAction : IExecutableAction
  {
    /// <summary>
    /// The action is enabled only when the context has a project, so Execute can assume one is
    /// there.
    /// </summary>
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) {
      return context.GetData(ProjectModelDataConstants.PROJECT) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute) {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION).NotNull();
      var project = context.GetData(ProjectModelDataConstants.PROJECT).NotNull();
      // Operators are resolved against the project's primary PSI module for its single target
      // framework id; NotNull throws if no module is found.
      var cSharpOperatorsResolveCacheGenerator = new CSharpOperatorsResolveCacheGenerator(solution.PsiModules().GetPrimaryPsiModule(project, project.GetSingleTargetFrameworkId()).NotNull());

      var path = FileSystemDefinition.CreateTemporaryFile(null, ".txt");
      cSharpOperatorsResolveCacheGenerator.GenerateFile(path);
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path.FullPath) { UseShellExecute = true });
    }
  }
}

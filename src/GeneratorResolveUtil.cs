/*
 * Resolves a predefined C# operator by name for given operand types, without source code, by
 * imitating C# operator overload resolution. ResolveSimplePredefinedOperator picks the unary or
 * binary predefined operator set from the operand count. It collects the applicable operators
 * through OperatorApplicableFilter, adding lifted forms unless the operator is short-circuit. With
 * more than one candidate, a symbol table is narrowed by LiftedOperatorsFilterOld and then by
 * BestOperatorFilterOld. BestOperatorFilterOld ranks candidates by conversion betterness, with a
 * tie-break that favours int, uint, long and ulong operators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Impl;
using JetBrains.ReSharper.Psi.CSharp.Resolve.OverloadResolution;
using JetBrains.ReSharper.Psi.CSharp.Util;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve.Filters;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve.Managed;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Psi.Util;
using JetBrains.Util;

namespace OperatorsResolveCacheGenerator
{
  internal static class GeneratorResolveUtil
  {
    /// <summary>
    /// Each operator contributes at most one symbol: itself if it accepts the operands, otherwise
    /// its lifted form if lifting is allowed and the lifted form accepts. A cheap name check runs
    /// first.
    /// </summary>
    [NotNull]
    private static ISymbolInfo[] GetApplicableOperators(OperatorApplicableFilter filter, [NotNull] IList<ISignOperator> operators, ISubstitution substitution, bool withoutLifting)
    {
      var localList = new LocalList<ISymbolInfo>();
      foreach (var op in operators)
      {
        if (!filter.AcceptName(op.ShortName))
          continue;

        if (filter.Accepts(op, substitution))
          localList.Add(new SymbolInfo(op, substitution));
        else if (!withoutLifting && op.IsLiftable(substitution))
        {
          var liftedOperator = new LiftedOperator(op);
          if (filter.Accepts(liftedOperator, substitution))
            localList.Add(new SymbolInfo(liftedOperator, substitution));
        }
      }
      return localList.ToArray();
    }

    [NotNull]public static ResolveResultWithInfo ResolveSimplePredefinedOperator([NotNull] IPsiModule module, string name, [NotNull] params IExpressionType[] operandTypes)
    {
      var predefined = CSharpPredefined.GetInstance(module);
      // A single operand selects the unary operators; any other count selects the binary ones.
      var signOperators = operandTypes.Length == 1 ? predefined.GetUnaryOperators() : predefined.GetBinaryOperators();
      OperatorApplicableFilter filter = new OperatorApplicableFilter(name, operandTypes);
      var substitution = EmptySubstitution.INSTANCE;
      // Lifting is switched off only for ShortCircuitAnd and ShortCircuitOr.
      var symbols = GetApplicableOperators(filter, signOperators, substitution, IsConditionalLogicOperator(name));
      // No candidates gives Unresolved, and a single candidate is returned directly with OK and no
      // further filtering.
      if (symbols.Length == 0)
        return ResolveResultWithInfo.Unresolved;
      else if (symbols.Length == 1)
        return new ResolveResultWithInfo(ResolveResultFactory.CreateResolveResult(symbols[0].GetDeclaredElement(), symbols[0].GetSubstitution()), ResolveErrorType.OK);

      // With several candidates, lifted operators that are not predefined are dropped first. The
      // best operator is then chosen by conversion comparison against the operand types.
      return ResolveUtil.CreateSymbolTable(symbols.Select(c => new DeclaredElementInstance(c.GetDeclaredElement(), c.GetSubstitution())))
        .Filter(name, LiftedOperatorsFilterOld.INSTANCE, 
        new BestOperatorFilterOld(module, new UniversalContext(module), operandTypes))
        .GetResolveResult(name);
    }

    private static bool IsConditionalLogicOperator(string name)
    {
      return name == "ShortCircuitAnd" || name == "ShortCircuitOr";
    }

    /// <summary>
    /// Keeps every non-lifted symbol and only those lifted operators whose IsPredefined is set. It
    /// reports true only when at least one symbol was kept.
    /// </summary>
    internal class LiftedOperatorsFilterOld : ISymbolFilter
    {
      [NotNull]
      public static readonly LiftedOperatorsFilterOld INSTANCE = new LiftedOperatorsFilterOld();

      private LiftedOperatorsFilterOld()
      {
      }

      public bool TryFilterToDestination(List<ISymbolInfo> source, List<ISymbolInfo> destination)
      {
        foreach (var symbolInfo in source)
        {
          var o = symbolInfo.GetDeclaredElement() as LiftedOperator;
          if (o == null || o.IsPredefined)
            destination.Add(symbolInfo);
        }
        return destination.Count > 0;
      }

      public ResolveErrorType ErrorType
      {
        get { return ResolveErrorType.IGNORABLE; }
      }

      public FilterRunType RunType
      {
        get { return FilterRunType.REGULAR; }
      }
    }

    internal class BestOperatorFilterOld : BetterMembersFilterBase
    {
      [NotNull] private readonly IPsiModule myPsiModule;
      [NotNull] private readonly IResolveContext myResolveContext;
      [NotNull] private readonly IExpressionType[] myArgumentTypes;

      public BestOperatorFilterOld([NotNull] IPsiModule psiModule, [NotNull] IResolveContext resolveContext, params IExpressionType[] expressionTypes)
      {
        myPsiModule = psiModule;
        myResolveContext = resolveContext;
        myArgumentTypes = expressionTypes;
      }

      /// <summary>
      /// IsBetterOperator returns 1, 0 or -1, and here 1 means left better, 0 means same and
      /// anything else means right better.
      /// </summary>
      protected override OrderValues IsBetterCandidate(ISymbolInfo symbol1, ISymbolInfo symbol2)
      {
        var op1 = (ISignOperator) symbol1.GetDeclaredElement();
        var op2 = (ISignOperator) symbol2.GetDeclaredElement();
        int betterOperator = IsBetterOperator(op1, symbol1.GetSubstitution(), op2, symbol2.GetSubstitution(), myArgumentTypes);

        if (betterOperator != 0)
        {
          if (betterOperator == 1)
            return OrderValues.LEFT_BETTER; //first is better than second
        }
        else
        {
          return OrderValues.SAME;
        }
        return OrderValues.RIGHT_BETTER; //second is better than first
      }

      /// <summary>
      /// Compares each argument's conversion to the two candidates' parameters at the same index,
      /// skipping null argument types. If one argument favours the first candidate and another
      /// favours the second, the result is 0. When conversions don't decide, the result falls back
      /// to GetOperatorPriority.
      /// </summary>
      private int IsBetterOperator(IParametersOwner candidate1, ISubstitution substitution1, IParametersOwner candidate2, ISubstitution substitution2, IExpressionType[] types)
      {
        int result = 0;
        for (int i = 0; i < types.Length; i++)
        {
          if (types[i] != null)
          {
            // Null literal will not get here 
            var type1 = substitution1.Apply(candidate1.Parameters[i].Type);
            var type2 = substitution2.Apply(candidate2.Parameters[i].Type);

            // Both candidates are compared at the Experimental language level.
            int conv = BetterFunctionMemberSelector.IsBetterConversion(type1, type2, types[i], types[i], myPsiModule, myResolveContext, CSharpLanguageLevel.Experimental, CSharpLanguageLevel.Experimental, true).Result;
            if (conv > 0)
            {
              if (result < 0)
                return 0;
              result = 1;
            }
            else if (conv < 0)
            {
              if (result == 1)
                return 0;
              result = -1;
            }
          }
        }

        if (result != 0)
          return result;

        int priorityFor1 = GetOperatorPriority(candidate1);
        int priorityFor2 = GetOperatorPriority(candidate2);

        if (priorityFor1 > priorityFor2)
          return 1;
        if (priorityFor1 < priorityFor2)
          return -1;

        return 0;
      }

      /// <summary>
      /// A priority is given only when all parameters share one type: int 4, uint 3, long 2, ulong
      /// 1. For example, (int, int) gets 4, so it beats (long, long) on a tie. A mixed signature
      /// such as (long, int), or no parameters, gets 0.
      /// </summary>
      private static int GetOperatorPriority(IParametersOwner candidate)
      {
        var parameters = candidate.Parameters;
        if (parameters.Count == 0)
          return 0;

        IType type = parameters[0].Type;
        for (int index = 1; index < parameters.Count; index++)
          if(!parameters[index].Type.Equals(type))
            return 0;

        if(type.IsInt())
          return 4;
        if (type.IsUint())
          return 3;
        if (type.IsLong())
          return 2;
        if (type.IsUlong())
          return 1;
        return 0;
      }
    }

    /// <summary>
    /// Accepts operators by name and applicability, and rejects float, double and decimal operators
    /// when every operand is integral.
    /// </summary>
    private class OperatorApplicableFilter : SimpleSymbolFilter
    {
      private readonly IExpressionType[] myOperandTypes;
      private readonly string myOperatorName;
      private readonly bool myAcceptFloatPointOperator;

      public OperatorApplicableFilter(string operatorName, params IExpressionType[] operandTypes)
      {
        myOperatorName = operatorName;
        myOperandTypes = operandTypes;
        // This is true if any operand, after unlifting, is neither a predefined integral type nor
        // a native numeric without runtime support. For example, (int, byte) gives false and (int,
        // double) gives true.
        myAcceptFloatPointOperator = myOperandTypes.Any(expressionType =>
        {
          var type = expressionType.ToIType().Unlift();
          if (type.IsCSharpPredefinedIntegral())
            return false;
          if (type.IsNativeNumericWithoutRuntimeSupport())
            return false;
          return true;
        });
      }

      public bool AcceptName(string name)
      {
        return myOperatorName == name;
      }

      public override bool Accepts(IDeclaredElement declaredElement, ISubstitution substitution)
      {
        var op = declaredElement as ISignOperator;
        if (!AcceptName(declaredElement.ShortName))
          return false;
        // When float-point operators are not accepted, any parameter that is float, double or
        // decimal, including lifted forms, rejects the operator.
        if (!myAcceptFloatPointOperator)
        {
          foreach (var parameter in op.Parameters)
          {
            var type = parameter.Type.Unlift();
            if (type.IsFloatOrDouble() || type.IsDecimal())
              return false;
          }
        }

        return op.IsApplicable(substitution, myOperandTypes, op.Module);
      }

      /// <summary>
      /// A rejection by this filter is reported as NOT_RESOLVED.
      /// </summary>
      public override ResolveErrorType ErrorType
      {
        get { return ResolveErrorType.NOT_RESOLVED; }
      }
    }
  }
}

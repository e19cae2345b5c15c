// Stand-in for the host platform's resolve plumbing: symbols, filters, the symbol table and
// resolve results.
using System.Collections.Generic;
using System.Linq;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.ReSharper.Psi.Resolve;

namespace JetBrains.ReSharper.Psi.Resolve
{
  public interface ISymbolInfo
  {
    IDeclaredElement GetDeclaredElement();
    ISubstitution GetSubstitution();
  }

  public class SymbolInfo : DeclaredElementInstance
  {
    public SymbolInfo(IDeclaredElement element, ISubstitution substitution) : base(element, substitution)
    {
    }
  }

  public interface ISymbolFilter
  {
    /// <summary>
    /// Adds the symbols that pass to the destination; false when the filter fails.
    /// </summary>
    bool TryFilterToDestination(List<ISymbolInfo> source, List<ISymbolInfo> destination);

    ResolveErrorType ErrorType { get; }
  }

  public enum FilterRunType
  {
    REGULAR
  }

  public enum OrderValues
  {
    LEFT_BETTER,
    RIGHT_BETTER,
    SAME
  }

  public enum ResolveErrorType
  {
    OK,
    IGNORABLE,
    NOT_RESOLVED,
    MULTIPLE_CANDIDATES
  }
}

namespace JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve.Managed
{
  public interface IResolveContext
  {
  }

  public class UniversalContext : IResolveContext
  {
    /// <summary>
    /// The module argument is ignored in this stub and nothing is stored, whereas the platform's
    /// universal context keeps the module that it resolves in.
    /// </summary>
    public UniversalContext(IPsiModule module)
    {
    }
  }
}

namespace JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve
{
  public class ResolveResultWithInfo
  {
    public static readonly ResolveResultWithInfo Unresolved = new ResolveResultWithInfo(null, ResolveErrorType.NOT_RESOLVED);

    private readonly DeclaredElementInstance myResult;
    /// <summary>
    /// The error type is stored but never exposed in this stub, whereas the platform's result
    /// offers it through a ResolveErrorType property.
    /// </summary>
    private readonly ResolveErrorType myErrorType;

    public ResolveResultWithInfo(DeclaredElementInstance result, ResolveErrorType errorType)
    {
      myResult = result;
      myErrorType = errorType;
    }

    /// <summary>
    /// The one candidate left; null when none or several are.
    /// </summary>
    public IDeclaredElement DeclaredElement => myResult?.GetDeclaredElement();
  }

  public static class ResolveResultFactory
  {
    public static DeclaredElementInstance CreateResolveResult(IDeclaredElement element, ISubstitution substitution)
    {
      return new DeclaredElementInstance(element, substitution);
    }
  }

  public static class ResolveUtil
  {
    public static SymbolTable CreateSymbolTable(IEnumerable<DeclaredElementInstance> symbols)
    {
      return new SymbolTable(symbols.ToList<ISymbolInfo>(), ResolveErrorType.OK);
    }
  }

  public class SymbolTable
  {
    private readonly List<ISymbolInfo> mySymbols;
    private readonly ResolveErrorType myErrorType;

    internal SymbolTable(List<ISymbolInfo> symbols, ResolveErrorType errorType)
    {
      mySymbols = symbols;
      myErrorType = errorType;
    }

    /// <summary>
    /// The symbols of that name, through each filter in turn; a filter that fails leaves them as
    /// they were and records its error type.
    /// </summary>
    public SymbolTable Filter(string name, params ISymbolFilter[] filters)
    {
      var symbols = mySymbols.Where(symbol => symbol.GetDeclaredElement().ShortName == name).ToList();
      var errorType = myErrorType;
      foreach (var filter in filters)
      {
        var destination = new List<ISymbolInfo>();
        if (filter.TryFilterToDestination(symbols, destination))
          symbols = destination;
        else if (errorType == ResolveErrorType.OK)
          errorType = filter.ErrorType;
      }
      return new SymbolTable(symbols, errorType);
    }

    public ResolveResultWithInfo GetResolveResult(string name)
    {
      var symbols = mySymbols.Where(symbol => symbol.GetDeclaredElement().ShortName == name).ToList();
      if (symbols.Count != 1)
        return new ResolveResultWithInfo(null, symbols.Count == 0 ? ResolveErrorType.NOT_RESOLVED : ResolveErrorType.MULTIPLE_CANDIDATES);
      return new ResolveResultWithInfo(ResolveResultFactory.CreateResolveResult(symbols[0].GetDeclaredElement(), symbols[0].GetSubstitution()), myErrorType);
    }
  }
}

namespace JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve.Filters
{
  public abstract class SimpleSymbolFilter
  {
    public abstract bool Accepts(IDeclaredElement declaredElement, ISubstitution substitution);

    public abstract ResolveErrorType ErrorType { get; }
  }

  /// <summary>
  /// Keeps each candidate that no other one beats.
  /// </summary>
  public abstract class BetterMembersFilterBase : ISymbolFilter
  {
    protected abstract OrderValues IsBetterCandidate(ISymbolInfo symbol1, ISymbolInfo symbol2);

    public bool TryFilterToDestination(List<ISymbolInfo> source, List<ISymbolInfo> destination)
    {
      destination.AddRange(source.Where(candidate => source.All(other => other == candidate || IsBetterCandidate(candidate, other) != OrderValues.RIGHT_BETTER)));
      return destination.Count > 0;
    }

    public ResolveErrorType ErrorType => ResolveErrorType.MULTIPLE_CANDIDATES;
  }
}

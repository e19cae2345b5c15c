// Stand-in for the host platform's C# type model and predefined operators, following the C#
// language specification: the predefined types, nullable types for lifting, the unknown type,
// implicit conversions, the predefined operator table and better conversion.
using System.Collections.Generic;
using System.Linq;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Impl.Types;
using JetBrains.ReSharper.Psi.CSharp.Types;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Psi.Util;

namespace JetBrains.ReSharper.Psi
{
  public interface IExpressionType
  {
    IType ToIType();
  }

  public interface IType : IExpressionType
  {
    string GetPresentableName(CSharpLanguage language);
  }

  public interface IDeclaredType : IType
  {
  }

  /// <summary>
  /// A predefined type by its C# keyword, a nullable type ("int?") over its underlying type, or
  /// the unknown type ("???").
  /// </summary>
  internal class DeclaredType : IDeclaredType
  {
    public DeclaredType(string name, IPsiModule module, IType underlying = null)
    {
      Name = name;
      Module = module;
      Underlying = underlying;
    }

    public string Name { get; }
    public IPsiModule Module { get; }
    public IType Underlying { get; }
    public bool IsNonNullableValueType => Underlying == null && Name != "string" && Name != "object" && Name != "???";

    public IType ToIType()
    {
      return this;
    }

    public string GetPresentableName(CSharpLanguage language)
    {
      return Name;
    }

    public DeclaredType MakeNullable()
    {
      return new DeclaredType(Name + "?", Module, this);
    }

    public override bool Equals(object obj)
    {
      return obj is DeclaredType other && other.Name == Name;
    }

    public override int GetHashCode()
    {
      return Name.GetHashCode();
    }
  }

  public class PredefinedType
  {
    private readonly IPsiModule myModule;

    public PredefinedType(IPsiModule module)
    {
      myModule = module;
    }

    public IDeclaredType Bool => Get("bool");
    public IDeclaredType Char => Get("char");
    public IDeclaredType String => Get("string");
    public IDeclaredType Sbyte => Get("sbyte");
    public IDeclaredType Byte => Get("byte");
    public IDeclaredType Short => Get("short");
    public IDeclaredType Ushort => Get("ushort");
    public IDeclaredType Int => Get("int");
    public IDeclaredType Uint => Get("uint");
    public IDeclaredType Long => Get("long");
    public IDeclaredType Ulong => Get("ulong");
    public IDeclaredType Float => Get("float");
    public IDeclaredType Double => Get("double");
    public IDeclaredType Decimal => Get("decimal");
    public IDeclaredType NativeInteger => Get("nint");
    public IDeclaredType NativeUnsignedInteger => Get("nuint");

    internal IDeclaredType Get(string keyword)
    {
      return new DeclaredType(keyword, myModule);
    }
  }

  public static class TypeFactory
  {
    public static IDeclaredType CreateUnknownType(IPsiModule module)
    {
      return new DeclaredType("???", module);
    }
  }

  public interface IDeclaredElement
  {
    string ShortName { get; }
  }

  public interface IParameter
  {
    IType Type { get; }
  }

  public interface IParametersOwner : IDeclaredElement
  {
    IList<IParameter> Parameters { get; }
  }

  public interface ISignOperator : IParametersOwner
  {
    IPsiModule Module { get; }
  }

  public interface ISubstitution
  {
    IType Apply(IType type);
  }

  public class EmptySubstitution : ISubstitution
  {
    public static readonly EmptySubstitution INSTANCE = new EmptySubstitution();

    public IType Apply(IType type)
    {
      return type;
    }
  }

  public class DeclaredElementInstance : ISymbolInfo
  {
    private readonly IDeclaredElement myElement;
    private readonly ISubstitution mySubstitution;

    public DeclaredElementInstance(IDeclaredElement element, ISubstitution substitution)
    {
      myElement = element;
      mySubstitution = substitution;
    }

    public IDeclaredElement GetDeclaredElement()
    {
      return myElement;
    }

    public ISubstitution GetSubstitution()
    {
      return mySubstitution;
    }
  }

  public static class SignOperatorExtensions
  {
    /// <summary>
    /// As many operands as parameters, each with an implicit conversion to its parameter type.
    /// </summary>
    public static bool IsApplicable(this ISignOperator op, ISubstitution substitution, IExpressionType[] operandTypes, IPsiModule module)
    {
      var parameters = op.Parameters;
      return parameters.Count == operandTypes.Length
        && operandTypes.Select((operand, i) => Conversions.IsImplicit(operand, substitution.Apply(parameters[i].Type))).All(converts => converts);
    }

    public static bool IsLiftable(this ISignOperator op, ISubstitution substitution)
    {
      return op.Parameters.All(parameter => ((DeclaredType) substitution.Apply(parameter.Type)).IsNonNullableValueType);
    }
  }

  internal static class Conversions
  {
    private static readonly Dictionary<string, string> ourImplicitNumeric = new Dictionary<string, string>
    {
      { "sbyte", "short int long float double decimal nint" },
      { "byte", "short ushort int uint long ulong float double decimal nint nuint" },
      { "short", "int long float double decimal nint" },
      { "ushort", "int uint long ulong float double decimal nint nuint" },
      { "int", "long float double decimal nint" },
      { "uint", "long ulong float double decimal nuint" },
      { "long", "float double decimal" },
      { "ulong", "float double decimal" },
      { "char", "ushort int uint long ulong float double decimal nint nuint" },
      { "float", "double" },
      { "nint", "long float double decimal" },
      { "nuint", "ulong float double decimal" }
    };

    private static readonly Dictionary<string, string> ourSignedOverUnsigned = new Dictionary<string, string>
    {
      { "sbyte", "byte ushort uint ulong" },
      { "short", "ushort uint ulong" },
      { "int", "uint ulong" },
      { "long", "ulong" }
    };

    /// <summary>
    /// Where an int constant may go when its value fits; a long constant goes only to ulong.
    /// </summary>
    private static readonly Dictionary<string, (long Min, long Max)> ourConstantRanges = new Dictionary<string, (long, long)>
    {
      { "sbyte", (sbyte.MinValue, sbyte.MaxValue) },
      { "byte", (0, byte.MaxValue) },
      { "short", (short.MinValue, short.MaxValue) },
      { "ushort", (0, ushort.MaxValue) },
      { "uint", (0, uint.MaxValue) },
      { "ulong", (0, long.MaxValue) },
      { "nint", (int.MinValue, int.MaxValue) },
      { "nuint", (0, uint.MaxValue) }
    };

    public static bool IsImplicit(IExpressionType operand, IType target)
    {
      var name = ((DeclaredType) target).Name;
      if (operand is ConstantType constant && (constant.GetDefaultType().IsInt() || name == "ulong")
          && ourConstantRanges.TryGetValue(name, out var range) && constant.Value >= range.Min && constant.Value <= range.Max)
        return true;
      return IsImplicit(operand.ToIType(), target);
    }

    /// <summary>
    /// Identity, implicit numeric, boxing and string to object, and S (or S?) to T? where S
    /// converts to T. The unknown type converts to nothing.
    /// </summary>
    public static bool IsImplicit(IType source, IType target)
    {
      DeclaredType from = (DeclaredType) source, to = (DeclaredType) target;
      if (from.Name == "???" || to.Name == "???")
        return false;
      if (from.Equals(to) || to.Name == "object")
        return true;
      if (to.Underlying != null)
        return IsImplicit(from.Underlying ?? from, to.Underlying);
      return ourImplicitNumeric.TryGetValue(from.Name, out var targets) && targets.Split(' ').Contains(to.Name);
    }

    /// <summary>
    /// An implicit conversion from the first to the second and none back, or signed over unsigned.
    /// </summary>
    public static bool IsBetterTarget(IType type1, IType type2)
    {
      if (IsImplicit(type1, type2) && !IsImplicit(type2, type1))
        return true;
      return ourSignedOverUnsigned.TryGetValue(((DeclaredType) type1.Unlift()).Name, out var worse) && worse.Split(' ').Contains(((DeclaredType) type2.Unlift()).Name);
    }
  }
}

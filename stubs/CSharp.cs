// Stand-in for the host platform's C# language pieces, following the C# language specification:
// the predefined operators, lifted operators, constants, better conversion and the C# type
// predicates.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.ReSharper.Psi.CSharp.ConstantValues;
using JetBrains.ReSharper.Psi.CSharp.Types;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve.Managed;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.ReSharper.Psi.Util;

namespace JetBrains.ReSharper.Psi.CSharp
{
  public class CSharpLanguage
  {
    public static readonly CSharpLanguage Instance = new CSharpLanguage();
  }

  /// <summary>
  /// This stub has only Experimental, while the platform's enum names each C# version.
  /// </summary>
  public enum CSharpLanguageLevel
  {
    Experimental
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.CSharp
{
  /// <summary>
  /// The C# language's predefined operators over the module's predefined types.
  /// </summary>
  public class CSharpPredefined
  {
    private const string Numeric = "int uint long ulong float double decimal nint nuint";
    private const string Integral = "int uint long ulong nint nuint";

    private static readonly ConditionalWeakTable<IPsiModule, CSharpPredefined> ourInstances = new ConditionalWeakTable<IPsiModule, CSharpPredefined>();

    private readonly List<ISignOperator> myBinaryOperators = new List<ISignOperator>();
    private readonly List<ISignOperator> myUnaryOperators = new List<ISignOperator>();
    private readonly IPsiModule myModule;

    private CSharpPredefined(IPsiModule module)
    {
      myModule = module;
      Add(myBinaryOperators, "op_Addition op_Subtraction op_Multiply op_Division op_Modulus op_LessThan op_GreaterThan op_LessThanOrEqual op_GreaterThanOrEqual", Numeric);
      Add(myBinaryOperators, "op_Addition", "string");
      Add(myBinaryOperators, "op_Addition", "string", "object");
      Add(myBinaryOperators, "op_Addition", "object", "string");
      Add(myBinaryOperators, "op_Equality op_Inequality", Numeric + " bool string");
      Add(myBinaryOperators, "op_LeftShift op_RightShift op_UnsignedRightShift", Integral, "int");
      Add(myBinaryOperators, "op_BitwiseAnd op_BitwiseOr op_ExclusiveOr", Integral + " bool");
      Add(myBinaryOperators, "ShortCircuitAnd ShortCircuitOr", "bool");
      Add(myUnaryOperators, "op_UnaryPlus", Numeric);
      Add(myUnaryOperators, "op_UnaryNegation", "int long float double decimal nint");
      Add(myUnaryOperators, "op_LogicalNot", "bool");
      Add(myUnaryOperators, "op_OnesComplement", Integral);
      Add(myUnaryOperators, "op_Increment op_Decrement", "sbyte byte short ushort char " + Numeric);
    }

    public static CSharpPredefined GetInstance(IPsiModule module)
    {
      return ourInstances.GetValue(module, m => new CSharpPredefined(m));
    }

    public IList<ISignOperator> GetBinaryOperators()
    {
      return myBinaryOperators;
    }

    public IList<ISignOperator> GetUnaryOperators()
    {
      return myUnaryOperators;
    }

    /// <summary>
    /// One operator per name and type: unary over the type for the unary list, else binary over
    /// the type and the second type (the same type when none is given).
    /// </summary>
    private void Add(List<ISignOperator> operators, string names, string types, string secondType = null)
    {
      var predefined = myModule.GetPredefinedType();
      foreach (var name in names.Split(' '))
        foreach (var type in types.Split(' '))
        {
          var parameters = new List<IType> { predefined.Get(type) };
          if (operators == myBinaryOperators)
            parameters.Add(predefined.Get(secondType ?? type));
          operators.Add(new PredefinedOperator(name, myModule, parameters));
        }
    }
  }

  internal class PredefinedOperator : ISignOperator
  {
    public PredefinedOperator(string name, IPsiModule module, IEnumerable<IType> parameterTypes)
    {
      ShortName = name;
      Module = module;
      Parameters = parameterTypes.Select(type => (IParameter) new Parameter(type)).ToList();
    }

    public string ShortName { get; }
    public IPsiModule Module { get; }
    public IList<IParameter> Parameters { get; }
  }

  internal record Parameter(IType Type) : IParameter;
}

namespace JetBrains.ReSharper.Psi.CSharp.Impl
{
  /// <summary>
  /// The operator with each parameter type made nullable.
  /// </summary>
  public class LiftedOperator : ISignOperator
  {
    private readonly ISignOperator myOperator;

    public LiftedOperator(ISignOperator op)
    {
      myOperator = op;
      Parameters = op.Parameters.Select(parameter => (IParameter) new CSharp.Parameter(((DeclaredType) parameter.Type).MakeNullable())).ToList();
    }

    public string ShortName => myOperator.ShortName;
    public IPsiModule Module => myOperator.Module;
    public IList<IParameter> Parameters { get; }
    public bool IsPredefined => myOperator is CSharp.PredefinedOperator;
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Types
{
  public interface ICSharpConstantType : IExpressionType
  {
    IType GetDefaultType();
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.ConstantValues
{
  public class ConstantValue
  {
    internal ConstantValue(long value, IType type)
    {
      Value = value;
      Type = type;
    }

    internal long Value { get; }
    internal IType Type { get; }
  }

  public static class CSharpConstantValueFactory
  {
    public static ConstantValue CreateIntValue(int value, IPsiModule module)
    {
      return new ConstantValue(value, module.GetPredefinedType().Int);
    }

    public static ConstantValue CreateLongValue(long value, IPsiModule module)
    {
      return new ConstantValue(value, module.GetPredefinedType().Long);
    }
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Impl.Types
{
  /// <summary>
  /// The type of a constant expression: its default type, and its value for constant conversions.
  /// </summary>
  public class ConstantType : ICSharpConstantType
  {
    private readonly ConstantValue myValue;

    public ConstantType(ConstantValue value, IPsiModule module)
    {
      myValue = value;
    }

    internal long Value => myValue.Value;

    public IType GetDefaultType()
    {
      return myValue.Type;
    }

    public IType ToIType()
    {
      return GetDefaultType();
    }
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Resolve.OverloadResolution
{
  public readonly record struct BetterConversionResult(int Result);

  public static class BetterFunctionMemberSelector
  {
    /// <summary>
    /// Positive when the conversion of the expression to the first type is better, negative when
    /// to the second, 0 when neither: first the type that the expression's type matches exactly,
    /// else the better conversion target.
    /// </summary>
    public static BetterConversionResult IsBetterConversion(IType type1, IType type2, IExpressionType expression1, IExpressionType expression2,
      IPsiModule module, IResolveContext context, CSharpLanguageLevel level1, CSharpLanguageLevel level2, bool flag)
    {
      if (type1.Equals(type2))
        return new BetterConversionResult(0);
      bool exact1 = type1.Equals(expression1.ToIType()), exact2 = type2.Equals(expression2.ToIType());
      if (exact1 != exact2)
        return new BetterConversionResult(exact1 ? 1 : -1);
      return new BetterConversionResult(Conversions.IsBetterTarget(type1, type2) ? 1 : Conversions.IsBetterTarget(type2, type1) ? -1 : 0);
    }
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Util
{
  public static class CSharpTypeUtil
  {
    public static bool IsCSharpPredefinedIntegral(this IType type)
    {
      return "sbyte byte short ushort int uint long ulong char".Split(' ').Contains(((DeclaredType) type).Name);
    }

    /// <summary>
    /// nint and nuint where the module targets .NET Framework, whose runtime lacks them.
    /// </summary>
    public static bool IsNativeNumericWithoutRuntimeSupport(this IType type)
    {
      var declaredType = (DeclaredType) type;
      return (declaredType.Name == "nint" || declaredType.Name == "nuint") && declaredType.Module.TargetFrameworkId.IsNetFramework;
    }
  }
}

namespace JetBrains.ReSharper.Psi.Util
{
  public static class TypesUtil
  {
    public static bool IsInt(this IType type) => Is(type, "int");
    public static bool IsUint(this IType type) => Is(type, "uint");
    public static bool IsLong(this IType type) => Is(type, "long");
    public static bool IsUlong(this IType type) => Is(type, "ulong");
    public static bool IsFloatOrDouble(this IType type) => Is(type, "float") || Is(type, "double");
    public static bool IsDecimal(this IType type) => Is(type, "decimal");

    public static IType Unlift(this IType type)
    {
      return ((DeclaredType) type).Underlying ?? type;
    }

    private static bool Is(IType type, string name)
    {
      return ((DeclaredType) type).Name == name;
    }
  }
}

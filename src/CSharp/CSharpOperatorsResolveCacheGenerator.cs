/*
 * Generates C# source text for a cache of resolved predefined operators by filling four markers in
 * a resource template. The constructor fixes the binary and unary operator names and the operand
 * types used. The static constructor registers the two short-circuit operators in shared
 * dictionaries. GenerateText builds init-method definitions and the text that calls them, for both
 * binary and unary operators. Each binary name gets three init methods: a general one, one for an
 * int constant operand and one for a long constant operand. Every resolution goes through
 * GeneratorResolveUtil.ResolveSimplePredefinedOperator, and results are written as type-name
 * literals.
 */
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.ConstantValues;
using JetBrains.ReSharper.Psi.CSharp.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Impl.Types;
using JetBrains.ReSharper.Psi.CSharp.Types;
using JetBrains.ReSharper.Psi.CSharp.Util;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve.Filters;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve.Managed;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.ReSharper.Psi.Resolve;

namespace OperatorsResolveCacheGenerator.CSharp
{
  internal class CSharpOperatorsResolveCacheGenerator : OperatorsResolveCacheGenerator
  {
    /// <summary>
    /// GenerateText replaces every occurrence of each marker in the template through
    /// string.Replace.
    /// </summary>
    private const string BINARY_OPERATORS_MARKER = "$BINARY_OPERATORS_MARKER$";
    private const string BINARY_INIT_MARKER = "$BINARY_INIT_MARKER$";
    private const string UNARY_OPERATORS_MARKER = "$UNARY_OPERATORS_MARKER$";
    private const string UNARY_INIT_MARKER = "$UNARY_INIT_MARKER$";

    /// <summary>
    /// Names of the cache fields in the generated code that the int-constant and long-constant init
    /// methods fill. They are passed to Tailer.
    /// </summary>
    private const string BinaryIntOperatorsCache = "myBinaryConstantIntOperatorsCache";
    private const string BinaryLongOperatorsCache = "myBinaryConstantLongOperatorsCache";


    /// <summary>
    /// ShortCircuitAnd and ShortCircuitOr have no op_ metadata names, so their generated
    /// representation and label are registered here. The labels become method names such as
    /// Init_BinaryAndAlso. Because the dictionaries are static, the entries apply to every
    /// instance.
    /// </summary>
    static CSharpOperatorsResolveCacheGenerator()
    {
      myOperatorNamesRepresentation["ShortCircuitAnd"] = "CSharpPredefined.BINARY_ANDALSO";
      myOperatorNamesRepresentation["ShortCircuitOr"] = "CSharpPredefined.BINARY_ORELSE";

      myOperatorLabels["ShortCircuitAnd"] = "BinaryAndAlso";
      myOperatorLabels["ShortCircuitOr"] = "BinaryOrElse";
    }

    public CSharpOperatorsResolveCacheGenerator([NotNull] IPsiModule module) : base(module)
    {
      // These strings are identifiers used in the emitted code, not values used during generation.
      myBinaryNamesCache = "myBinaryOperatorNames";
      myUnaryNamesCache = "myUnaryOperatorNames";
      myBinaryOperatorsCache = "myBinaryOperatorsCache";
      myUnaryOperatorsCache = "myUnaryOperatorsCache";

      myPredefinedType = "myPredefinedType";

      // The unknown type is the last operand type, so the cache also holds entries for operands of
      // unknown type.
      IDeclaredType unknownType = TypeFactory.CreateUnknownType(module); 

      // GenerateConstantMethodBody iterates this list, pairing a constant with each entry in both
      // operand orders.
      myTypes = new[]
                  { 
                    myPredefined.Bool, myPredefined.Char, myPredefined.String, 
                    myPredefined.Sbyte, myPredefined.Byte,
                    myPredefined.Short, myPredefined.Ushort, myPredefined.Int,
                    myPredefined.Uint, myPredefined.Long, myPredefined.Ulong,
                    myPredefined.Float, myPredefined.Double, myPredefined.Decimal,
                    myPredefined.NativeInteger, myPredefined.NativeUnsignedInteger,
                    unknownType
                  };

      // The order of this list fixes the order of the emitted init methods and of their
      // invocations. The two short-circuit names are later resolved without lifted forms.
      myBinaryNames = new List<string>
                        {
                          "op_Addition", "op_Subtraction", "op_Multiply", "op_Division",
                          "op_Modulus", "op_Equality", "op_Inequality",
                          "op_LessThan", "op_GreaterThan", "op_LessThanOrEqual",
                          "op_GreaterThanOrEqual", "op_LeftShift", "op_RightShift",
                          "op_UnsignedRightShift", "op_BitwiseAnd", "op_BitwiseOr",
                          "op_ExclusiveOr", "ShortCircuitAnd", "ShortCircuitOr"	
                        };

      myUnaryNames = new List<string>
                       {
                         "op_UnaryPlus", "op_UnaryNegation", "op_LogicalNot",
                         "op_OnesComplement", "op_Increment", "op_Decrement"
                       };
    }

    /// <summary>
    /// The representation argument is not used. For an int and a long operand, C# resolves to the
    /// (long, long) operator, so the text is a pair of "long" and "long". When no operator was
    /// resolved, the text is EMPTY.
    /// </summary>
    protected override string GetBinaryResolveResultText(ISignOperator signOperator, string representation)
    {
      if (signOperator == null)
        return "EMPTY";

      return string.Format("new Pair<string, string>(\"{0}\", \"{1}\")", 
        signOperator.Parameters[0].Type.GetPresentableName(CSharpLanguage.Instance), signOperator.Parameters[1].Type.GetPresentableName(CSharpLanguage.Instance));
    }

    /// <summary>
    /// Writes the quoted parameter type name. For example, unary negation on a byte resolves to the
    /// int operator, giving "int". When no operator was resolved, the text is the literal null.
    /// </summary>
    protected override string GetUnaryResolveResultText(ISignOperator signOperator, string representation)
    {
      if (signOperator == null)
        return "null";

      IParameter parameter = signOperator.Parameters[0];
      return string.Format("\"{0}\"", parameter.Type.GetPresentableName(CSharpLanguage.Instance));
    }

    protected override ResolveResultWithInfo ResolveBinaryOperator(string operatorName, IExpressionType leftType, IExpressionType rightType)
    {
      return GeneratorResolveUtil.ResolveSimplePredefinedOperator(myModule, operatorName, leftType,rightType);
    }

    protected override ResolveResultWithInfo ResolveUnaryOperator(string name, IExpressionType type)
    {
      return GeneratorResolveUtil.ResolveSimplePredefinedOperator(myModule, name, type);
    }

    /// <summary>
    /// All four blocks are built before any substitution. The binary markers are filled with method
    /// definitions and with the invocation lines.
    /// </summary>
    protected override string GenerateText()
    {
      var template = CSharpOperatorsResolveCacheGeneratorResources.Template;

      string binaryInitCodeBlock = CreateBinaryOperatorsResolutionCache();
      string binaryInitCodeInsert = CreateBinaryOperatorsByName();
      string unaryInitCodeBlock = CreateUnaryOperatorsResolutionCache();
      string unaryInitCodeInsert = CreateUnaryOperatorsByName();

      return template
        .Replace(BINARY_OPERATORS_MARKER, binaryInitCodeBlock)
        .Replace(BINARY_INIT_MARKER, binaryInitCodeInsert)
        .Replace(UNARY_OPERATORS_MARKER, unaryInitCodeBlock)
        .Replace(UNARY_INIT_MARKER, unaryInitCodeInsert);
    }

    /// <summary>
    /// Maps a name to its init method through its label, for example ShortCircuitAnd to
    /// Init_BinaryAndAlso. The int and long variants below give Init_ConstantIntBinaryAndAlso and
    /// Init_ConstantLongBinaryAndAlso.
    /// </summary>
    private string CreateBinaryMethodName(string operatorName)
    {
      return "Init_" + myOperatorLabels[operatorName];
    }

    private string CreateBinaryConstantIntMethodName(string operatorName)
    {
      return "Init_ConstantInt" + myOperatorLabels[operatorName];
    }

    private string CreateBinaryConstantLongMethodName(string operatorName)
    {
      return "Init_ConstantLong" + myOperatorLabels[operatorName];
    }

    private string CreateUnaryMethodName(string operatorName)
    {
      return "Init_" + myOperatorLabels[operatorName];
    }

    /// <summary>
    /// Operators are resolved with the constant type itself, but keys are written with its default
    /// type. For an int constant and a long operand, the key is the pair ("int", "long") even
    /// though resolution saw a constant.
    /// </summary>
    private string GenerateConstantMethodBody(string operatorName, ICSharpConstantType constantType, string cacheName)
    {
      var result = new StringBuilder();

      IType constantDefaultType = constantType.GetDefaultType();
      result.AppendLine(BinaryHeader());

      var representation = myOperatorNamesRepresentation[operatorName];
      foreach (var type in myTypes)
      {
        // When the type equals the constant's default type, only the reversed order is emitted.
        // For an int constant with int, the key ("int", "int") is written once rather than twice.
        if (!Equals(constantDefaultType, type))
        {
          var signOperatorResolve = (ISignOperator)GeneratorResolveUtil.ResolveSimplePredefinedOperator(myModule, operatorName, constantType, type).DeclaredElement;
          result.AppendLine(GetOperatorText(GetBinaryKeyText(constantDefaultType, type), GetBinaryResolveResultText(signOperatorResolve, representation)));
        }
        // The operand order is reversed here so that the constant appears as the right operand.
        var signOperatorResolveInv = (ISignOperator) GeneratorResolveUtil.ResolveSimplePredefinedOperator(myModule, operatorName, type, constantType).DeclaredElement;
        result.AppendLine(GetOperatorText(GetBinaryKeyText(type, constantDefaultType), GetBinaryResolveResultText(signOperatorResolveInv, representation)));
      }
      result.AppendLine(Tailer(cacheName, representation));

      return result.ToString();
    }

    private string GenerateConstantIntMethodBody(string operatorName)
    {
      // The constant operand carries the value int.MaxValue. The long variant below uses
      // long.MaxValue.
      var constantIntType = new ConstantType(CSharpConstantValueFactory.CreateIntValue(int.MaxValue, myModule), myModule);
      return GenerateConstantMethodBody(operatorName, constantIntType, BinaryIntOperatorsCache);
    }

    private string GenerateConstantLongMethodBody(string operatorName)
    {
      var constantLongType = new ConstantType(CSharpConstantValueFactory.CreateLongValue(long.MaxValue, myModule), myModule);
      return GenerateConstantMethodBody(operatorName, constantLongType, BinaryLongOperatorsCache);
    }

    /// <summary>
    /// Emits one six-space-indented line per binary name. CollapseMethodInvocations combines the
    /// three init method names, which match those defined in CreateBinaryOperatorsResolutionCache.
    /// </summary>
    private string CreateBinaryOperatorsByName()
    {
      var result = new StringBuilder();
      foreach (var name in myBinaryNames)
        result.AppendLine("      " + CollapseMethodInvocations(CreateBinaryMethodName(name),
          CreateBinaryConstantIntMethodName(name),
          CreateBinaryConstantLongMethodName(name)));
      return result.ToString();
    }

    /// <summary>
    /// For each name, the three init methods are defined in this order: general, constant int, then
    /// constant long. The names are the ones invoked by CreateBinaryOperatorsByName.
    /// </summary>
    private string CreateBinaryOperatorsResolutionCache()
    {
      var result = new StringBuilder();
      foreach (var name in myBinaryNames)
      {
        result.AppendLine(CreateInitMethod(CreateBinaryMethodName(name), GenerateBinaryMethodBody(name)));
        result.AppendLine(CreateInitMethod(CreateBinaryConstantIntMethodName(name), GenerateConstantIntMethodBody(name)));
        result.AppendLine(CreateInitMethod(CreateBinaryConstantLongMethodName(name), GenerateConstantLongMethodBody(name)));
      }
      return result.ToString();
    }

    /// <summary>
    /// Unary operators get a single init method each, with no constant variants.
    /// </summary>
    private string CreateUnaryOperatorsByName()
    {
      var result = new StringBuilder();
      foreach (var name in myUnaryNames)
        result.AppendLine("      " + CollapseMethodInvocations(CreateUnaryMethodName(name)));
      return result.ToString();
    }

    private string CreateUnaryOperatorsResolutionCache()
    {
      var result = new StringBuilder();
      foreach (var name in myUnaryNames)
        result.AppendLine(CreateInitMethod(CreateUnaryMethodName(name), GenerateUnaryMethodBody(name)));
      return result.ToString();
    }

    /// <summary>
    /// Keys use the same Pair literal format as the binary results, built from C# presentable
    /// names, for example ("int", "long").
    /// </summary>
    protected override string GetBinaryKeyText(IType leftType, IType rightType)
    {
      return string.Format("new Pair<string, string>(\"{0}\", \"{1}\")",
        leftType.GetPresentableName(CSharpLanguage.Instance),
        rightType.GetPresentableName(CSharpLanguage.Instance));
    }

    /// <summary>
    /// For example, a byte operand gives the quoted key "byte".
    /// </summary>
    protected override string GetUnaryKeyText(IType type)
    {
      return string.Format("\"{0}\"", type.GetPresentableName(CSharpLanguage.Instance));
    }

  }
}

/*
 * Builds C# source text for a table of resolved operators: for each operator it resolves every
 * type in myTypes, or every ordered pair of them, and emits one dictionary assignment per case.
 * Subclasses supply the type list, the resolution, the key and result text, and the cache names.
 * This base class only lays out the lines. A generated body declares result, adds the entries,
 * then stores result in the named cache under the operator's OperatorName constant. GenerateFile
 * writes the whole text from GenerateText to a path.
 */
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.Util;

namespace OperatorsResolveCacheGenerator
{
  internal abstract class OperatorsResolveCacheGenerator
  {
    protected List<string> myBinaryNames = new List<string>();
    protected List<string> myUnaryNames = new List<string>();
    protected readonly IPsiModule myModule;
    protected readonly ISolution mySolution;
    protected readonly PredefinedType myPredefined;
    /// <summary>
    /// This must be assigned before any body is generated. Binary bodies emit n*n entries per
    /// operator, so 15 types give 225 lines; unary bodies emit n.
    /// </summary>
    protected IType[] myTypes;
    /// <summary>
    /// Maps each op_* method name to the OperatorName constant that keys the generated cache. It
    /// holds the same keys as myOperatorLabels.
    /// </summary>
    protected static readonly Dictionary<string, string> myOperatorNamesRepresentation = new Dictionary<string, string>();
    /// <summary>
    /// Maps the same op_* names to short labels, one for each of the 23 operators.
    /// </summary>
    protected static readonly Dictionary<string, string> myOperatorLabels = new Dictionary<string, string>();

    /// <summary>
    /// Fills both maps once, before the type is first used. A name that is not listed here makes
    /// the indexer lookups in the body generators throw KeyNotFoundException.
    /// </summary>
    static OperatorsResolveCacheGenerator()
    {
      myOperatorNamesRepresentation["op_Addition"] = "OperatorName.BINARY_PLUS";
      myOperatorNamesRepresentation["op_Subtraction"] = "OperatorName.BINARY_MINUS";
      myOperatorNamesRepresentation["op_Multiply"] = "OperatorName.BINARY_MULTIPLY";
      myOperatorNamesRepresentation["op_Division"] = "OperatorName.BINARY_DIVIDE";
      myOperatorNamesRepresentation["op_Modulus"] = "OperatorName.BINARY_MODULUS";
      myOperatorNamesRepresentation["op_Equality"] = "OperatorName.BINARY_EQUALITY";
      myOperatorNamesRepresentation["op_Inequality"] = "OperatorName.BINARY_INEQUALITY";
      myOperatorNamesRepresentation["op_LessThan"] = "OperatorName.BINARY_LT";
      myOperatorNamesRepresentation["op_GreaterThan"] = "OperatorName.BINARY_GT";
      myOperatorNamesRepresentation["op_LessThanOrEqual"] = "OperatorName.BINARY_LE";
      myOperatorNamesRepresentation["op_GreaterThanOrEqual"] = "OperatorName.BINARY_GE";
      myOperatorNamesRepresentation["op_LeftShift"] = "OperatorName.BINARY_LEFTSHIFT";
      myOperatorNamesRepresentation["op_RightShift"] = "OperatorName.BINARY_RIGHTSHIFT";
      myOperatorNamesRepresentation["op_UnsignedRightShift"] = "OperatorName.BINARY_UNSIGNEDRIGHTSHIFT";
      myOperatorNamesRepresentation["op_BitwiseAnd"] = "OperatorName.BINARY_BITWISE_AND";
      myOperatorNamesRepresentation["op_BitwiseOr"] = "OperatorName.BINARY_BITWISE_OR";
      myOperatorNamesRepresentation["op_ExclusiveOr"] = "OperatorName.BINARY_EXCLUSIVE_OR";
      myOperatorNamesRepresentation["op_UnaryPlus"] = "OperatorName.UNARY_PLUS";
      myOperatorNamesRepresentation["op_UnaryNegation"] = "OperatorName.UNARY_MINUS";
      myOperatorNamesRepresentation["op_LogicalNot"] = "OperatorName.UNARY_LOGNOT";
      myOperatorNamesRepresentation["op_OnesComplement"] = "OperatorName.UNARY_COMPLEMENT";
      myOperatorNamesRepresentation["op_Increment"] = "OperatorName.UNARY_INCREMENT";
      myOperatorNamesRepresentation["op_Decrement"] = "OperatorName.UNARY_DECREMENT";

      myOperatorLabels["op_Addition"] = "BinaryPlus";
      myOperatorLabels["op_Subtraction"] = "BinaryMinus";
      myOperatorLabels["op_Multiply"] = "BinaryMultiply";
      myOperatorLabels["op_Division"] = "BinaryDivision";
      myOperatorLabels["op_Modulus"] = "BinaryMod";
      myOperatorLabels["op_Equality"] = "BinaryEquality";
      myOperatorLabels["op_Inequality"] = "BinaryInequality";
      myOperatorLabels["op_LessThan"] = "BinaryLessThan";
      myOperatorLabels["op_GreaterThan"] = "BinaryGreaterThan";
      myOperatorLabels["op_LessThanOrEqual"] = "BinaryLessOrEq";
      myOperatorLabels["op_GreaterThanOrEqual"] = "BinaryGreaterOrEq";
      myOperatorLabels["op_LeftShift"] = "BinaryLeftShift";
      myOperatorLabels["op_RightShift"] = "BinaryRightShift";
      myOperatorLabels["op_UnsignedRightShift"] = "BinaryUnsignedRightShift";
      myOperatorLabels["op_BitwiseAnd"] = "BinaryAnd";
      myOperatorLabels["op_BitwiseOr"] = "BinaryOr";
      myOperatorLabels["op_ExclusiveOr"] = "BinaryXor";
      myOperatorLabels["op_UnaryPlus"] = "UnaryPlus";
      myOperatorLabels["op_UnaryNegation"] = "UnaryMinus";
      myOperatorLabels["op_LogicalNot"] = "UnaryNot";
      myOperatorLabels["op_OnesComplement"] = "UnaryComplement";
      myOperatorLabels["op_Increment"] = "UnaryIncrement";
      myOperatorLabels["op_Decrement"] = "UnaryDecrement";
    }

    /// <summary>
    /// The solution and the predefined types are both taken from the module, so every resolution
    /// uses that module's references.
    /// </summary>
    protected OperatorsResolveCacheGenerator([NotNull] IPsiModule module)
    {
      mySolution = module.GetSolution();
      myModule = module;
      myPredefined = module.GetPredefinedType();
    }

    protected abstract string GenerateText();

    /// <summary>
    /// GenerateText runs to completion before the write begins, so if generation throws, the file
    /// is left untouched.
    /// </summary>
    public void GenerateFile(FileSystemPath path) {
      path.WriteAllText(GenerateText());
    }

    /// <summary>
    /// For example, GetOperatorText("K", "V") gives six spaces followed by result[K] = V; which
    /// matches the indentation of the method body.
    /// </summary>
    protected string GetOperatorText(string keyText, string initializerText) {
      return "      result[" + keyText + "] = " + initializerText + ";";
    }

    /// <summary>
    /// Wraps the body in a parameterless private method indented four spaces. The body is appended
    /// unchanged, so its lines must already carry their own six-space indentation.
    /// </summary>
    protected string CreateInitMethod(string name, string body) {
      var builder = new StringBuilder();
      builder.AppendLine("    private void " + name + "()");
      builder.AppendLine("    {");
      builder.AppendLine(body);
      builder.AppendLine("    }");

      return builder.ToString();
    }

    /// <summary>
    /// Binary entries map a pair of type texts to a pair of result strings; unary entries map one
    /// string to one string.
    /// </summary>
    protected string BinaryHeader() {
      return "      var result = new Dictionary<Pair<string, string>, Pair<string, string>>();";
    }

    protected string UnaryHeader() {
      return "      var result = new Dictionary<string, string>();";
    }

    /// <summary>
    /// For example, Tailer("cache", "OperatorName.BINARY_PLUS") gives
    /// cache[OperatorName.BINARY_PLUS] = result; which closes a body.
    /// </summary>
    protected string Tailer(string cacheName, string representation) {
      return "      " + cacheName + "[" + representation + "] = result;";
    }

    /// <summary>
    /// Puts all calls on one line. For example, ("A", "B") gives "A(); B(); " with a trailing
    /// space, and no names give an empty string.
    /// </summary>
    protected string CollapseMethodInvocations(params string[] methodNames) {
      var builder = new StringBuilder();

      foreach (string name in methodNames)
        builder.Append(name + "(); ");

      return builder.ToString();
    }

    protected abstract string GetBinaryResolveResultText(ISignOperator signOperator, string representation);
    protected abstract string GetUnaryResolveResultText(ISignOperator signOperator, string representation);
    
    /// <summary>
    /// The outer loop runs over the left type, so all entries for one left type sit together. The
    /// declared element is cast straight to ISignOperator: a null element is passed on as null,
    /// while an element of another kind makes the cast throw.
    /// </summary>
    protected string GenerateBinaryMethodBody(string operatorName) {
      var builder = new StringBuilder();

      builder.AppendLine(BinaryHeader());

      // The name is looked up before the loops, so an unknown operator fails before any entry is
      // built.
      string representation = myOperatorNamesRepresentation[operatorName];

      foreach (IType left in myTypes)
        foreach (IType right in myTypes) {
          ResolveResultWithInfo resolveResult = ResolveBinaryOperator(operatorName, left, right);
          builder.AppendLine(GetOperatorText(GetBinaryKeyText(left, right), GetBinaryResolveResultText((ISignOperator) resolveResult.DeclaredElement, representation)));
        }

      builder.AppendLine(Tailer(myBinaryOperatorsCache, representation));
      return builder.ToString();
    }

    protected string GenerateUnaryMethodBody(string name) {
      var builder = new StringBuilder();
      // The lookup comes first here as well, before the header is added.
      string representation = myOperatorNamesRepresentation[name];

      builder.AppendLine(UnaryHeader());

      foreach (IType type in myTypes) {
        ResolveResultWithInfo resolveResult = ResolveUnaryOperator(name, type);
        builder.AppendLine(GetOperatorText(GetUnaryKeyText(type), GetUnaryResolveResultText((ISignOperator) resolveResult.DeclaredElement, representation)));
      }

      builder.AppendLine(Tailer(myUnaryOperatorsCache, representation));

      return builder.ToString();
    }

    /// <summary>
    /// These hold identifiers for the generated code and are set outside this class. Of them, the
    /// base class reads only the two operator cache names, and only in its Tailer calls.
    /// </summary>
    protected string myBinaryNamesCache;
    protected string myUnaryNamesCache;
    protected string myBinaryOperatorsCache;
    protected string myUnaryOperatorsCache;
    protected string myPredefinedType;

    protected abstract string GetBinaryKeyText(IType leftType, IType rightType);
    protected abstract string GetUnaryKeyText(IType type);

    /// <summary>
    /// Returns the resolve result whose DeclaredElement the body generators cast to ISignOperator.
    /// </summary>
    protected abstract ResolveResultWithInfo ResolveBinaryOperator(string operatorName, IExpressionType leftType, IExpressionType rightType);
    protected abstract ResolveResultWithInfo ResolveUnaryOperator(string name, IExpressionType type);
  }
}

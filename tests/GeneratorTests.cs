/*
 * Checks the predefined-operator resolution that the generator uses, and the table that it writes.
 * One test runs the program's entry point in a fresh working folder and reads back File.txt, with
 * a regular expression pulling single entries out of named Init methods. The other tests call
 * ResolveSimplePredefinedOperator through Resolve with predefined or constant operand types, and
 * compare the parameter types of the winning operator. All of them share one module opened through
 * TestHost. The tests change process-wide state (the current directory, environment variables and
 * the culture), so parallel runs are disabled for the whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.ConstantValues;
using JetBrains.ReSharper.Psi.CSharp.Impl.Types;
using JetBrains.ReSharper.Psi.Modules;
using OperatorsResolveCacheGenerator;
using OperatorsResolveCacheGenerator.BuildScript;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  public class GeneratorTests
  {
    /// <summary>
    /// Opened once, when the class is first used, and shared by every test. ourTypes must be
    /// declared after ourModule because static initializers run in textual order.
    /// </summary>
    private static readonly IPsiModule ourModule = OpenModule();
    private static readonly PredefinedType ourTypes = ourModule.GetPredefinedType();

    private static IPsiModule OpenModule()
    {
      var (solution, project) = TestHost.OpenProject();
      // OpenProject gives the project a single target framework, which is the one asked for here.
      return solution.PsiModules().GetPrimaryPsiModule(project, project.GetSingleTargetFrameworkId());
    }

    /// <summary>
    /// The parameter types of the operator that wins, or null when none does.
    /// </summary>
    private static string Resolve(string name, params IExpressionType[] operandTypes)
    {
      // An unresolved result has a null DeclaredElement, and casting null gives null, so op is
      // null rather than the cast throwing.
      var op = (ISignOperator) GeneratorResolveUtil.ResolveSimplePredefinedOperator(ourModule, name, operandTypes).DeclaredElement;
      // Joins the C# presentable names, so for sbyte + byte the result is "int, int".
      return op == null ? null : string.Join(", ", op.Parameters.Select(parameter => parameter.Type.GetPresentableName(CSharpLanguage.Instance)));
    }

    /// <summary>
    /// A constant type carries its value, so resolution can check whether that value fits a
    /// narrower target, as ConstantsConvertWhereTheirValueFits relies on.
    /// </summary>
    private static IExpressionType IntConstant(int value)
    {
      return new ConstantType(CSharpConstantValueFactory.CreateIntValue(value, ourModule), ourModule);
    }

    private static IExpressionType LongConstant(long value)
    {
      return new ConstantType(CSharpConstantValueFactory.CreateLongValue(value, ourModule), ourModule);
    }

    [Fact]
    public void MainWritesTheOperatorsTableToFileTxtInTheWorkingFolder()
    {
      // Seeding File.txt with "stale" lets the test prove that the program overwrites the file
      // rather than appending to it.
      var folder = Directory.CreateTempSubdirectory().FullName;
      File.WriteAllText(Path.Combine(folder, "File.txt"), "stale");
      var previous = Directory.GetCurrentDirectory();
      Directory.SetCurrentDirectory(folder);
      try
      {
        // The entry point is invoked by reflection, with one argument. The output is still
        // expected at File.txt in the working folder.
        typeof(GenerateAppConfig).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "ignored.txt" } });
      }
      finally
      {
        // The directory is restored in finally, so the next test's relative paths such as test.sln
        // resolve as before even if the entry point throws.
        Directory.SetCurrentDirectory(previous);
      }

      var text = File.ReadAllText(Path.Combine(folder, "File.txt"));
      // Finds "void <method>()" and then the first assignment to result[key] without crossing a
      // closing brace, and returns the assigned text. When nothing matches, Groups[1].Value is an
      // empty string.
      string Entry(string method, string key) =>
        Regex.Match(text, "void " + method + @"\(\)[^}]*?result\[" + Regex.Escape(key) + @"\] = ([^;]*);").Groups[1].Value;
      Assert.DoesNotContain("stale", text);
      Assert.DoesNotContain("_MARKER$", text);
      Assert.Equal("new Pair<string, string>(\"int\", \"int\")", Entry("Init_BinaryPlus", "new Pair<string, string>(\"sbyte\", \"byte\")"));
      // int + ulong has no operator (compare
      // FloatingPointOperatorsNeedAnOperandThatIsNotIntegral), so its entry is EMPTY.
      Assert.Equal("EMPTY", Entry("Init_BinaryPlus", "new Pair<string, string>(\"int\", \"ulong\")"));
      // In the constant table, an int constant beside uint resolves to uint, uint.
      Assert.Equal("new Pair<string, string>(\"uint\", \"uint\")", Entry("Init_ConstantIntBinaryPlus", "new Pair<string, string>(\"int\", \"uint\")"));
      Assert.Equal("\"long\"", Entry("Init_UnaryMinus", "\"uint\""));
      // The six-space indentation is part of the expected line.
      Assert.Contains("      myBinaryOperatorsCache[CSharpPredefined.BINARY_ANDALSO] = result;", text);
    }

    [Fact]
    public void BetterConversionPrefersTheExactTypeThenTheBetterTarget()
    {
      // The increment keeps byte as its exact type, while sbyte + byte has no exact match and goes
      // to int, the better conversion target.
      Assert.Equal("byte", Resolve("op_Increment", ourTypes.Byte));
      Assert.Equal("int, int", Resolve("op_Addition", ourTypes.Sbyte, ourTypes.Byte));
      Assert.Equal("long, long", Resolve("op_Addition", ourTypes.Int, ourTypes.Long));
    }

    [Fact]
    public void SignedOverUnsignedAndThePriorityFallbackPickIntForChars()
    {
      // int beats uint as signed over unsigned, and nuint, to which neither converts, by priority.
      Assert.Equal("int, int", Resolve("op_Addition", ourTypes.Char, ourTypes.Char));
    }

    [Fact]
    public void ConstantsConvertWhereTheirValueFits()
    {
      // int.MaxValue fits in uint, so uint, uint wins. -1 does not fit, so both operands must
      // widen to long.
      Assert.Equal("uint, uint", Resolve("op_Addition", IntConstant(int.MaxValue), ourTypes.Uint));
      Assert.Equal("long, long", Resolve("op_Addition", IntConstant(-1), ourTypes.Uint));
      Assert.Equal("ulong, ulong", Resolve("op_Addition", ourTypes.Ulong, LongConstant(long.MaxValue)));
      // -1 fits no unsigned type, and no signed operator accepts ulong, so nothing resolves.
      Assert.Null(Resolve("op_Addition", ourTypes.Ulong, LongConstant(-1)));
      // A long constant converts to ulong only.
      Assert.Equal("long, long", Resolve("op_Addition", LongConstant(1), ourTypes.Uint));
    }

    [Fact]
    public void FloatingPointOperatorsNeedAnOperandThatIsNotIntegral()
    {
      // Both operands are integral and no integral operator takes int with ulong, and the
      // floating-point operators are not tried.
      Assert.Null(Resolve("op_Addition", ourTypes.Int, ourTypes.Ulong));
      Assert.Null(Resolve("op_Addition", ourTypes.NativeInteger, ourTypes.NativeUnsignedInteger));
      Assert.Equal("float, float", Resolve("op_Addition", ourTypes.Int, ourTypes.Float));
      // Neither float nor decimal converts to the other, so no operator applies.
      Assert.Null(Resolve("op_Addition", ourTypes.Float, ourTypes.Decimal));
    }

    [Fact]
    public void StringConcatenationTakesObjectForTheOtherOperand()
    {
      // The non-string side is taken as object, on whichever side it stands.
      Assert.Equal("string, object", Resolve("op_Addition", ourTypes.String, ourTypes.Int));
      Assert.Equal("object, string", Resolve("op_Addition", ourTypes.Bool, ourTypes.String));
      Assert.Equal("string, string", Resolve("op_Addition", ourTypes.String, ourTypes.String));
    }

    [Fact]
    public void ShiftsTakeAnIntCount()
    {
      // The count must be int; a long count does not convert, so the second call resolves nothing.
      Assert.Equal("long, int", Resolve("op_LeftShift", ourTypes.Long, ourTypes.Int));
      Assert.Null(Resolve("op_LeftShift", ourTypes.Int, ourTypes.Long));
    }

    [Fact]
    public void NoApplicableOperatorGivesNothing()
    {
      Assert.Null(Resolve("op_Equality", ourTypes.Int, ourTypes.String));
      Assert.Null(Resolve("op_Addition", TypeFactory.CreateUnknownType(ourModule), ourTypes.Int));
      Assert.Null(Resolve("op_UnaryNegation", ourTypes.Ulong));
      // ShortCircuitAnd is looked up by that name and resolves to bool, bool.
      Assert.Equal("bool, bool", Resolve("ShortCircuitAnd", ourTypes.Bool, ourTypes.Bool));
    }
  }
}

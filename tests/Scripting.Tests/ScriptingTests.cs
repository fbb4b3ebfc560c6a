using System;
using System.IO;
using System.Reflection;
using Seagull.Scripting;
using Xunit;

namespace Scripting.Tests
{
    public class ScriptingTests
    {
        public class Counter { public int Start; }

        [Fact]
        public void CSharpExpressionRuns()
        {
            var expression = new CodeExpression<int>(CodeLanguage.CSharp) { Expression = "1 + 2 * 3" };
            Assert.Equal(7, expression.Run());
            // a changed expression is compiled again
            expression.Expression = "\"abc\".Length";
            Assert.Equal(3, expression.Run());
        }

        [Fact]
        public void CSharpMethodRunsWithArguments()
        {
            var method = new CodeMethod(CodeLanguage.CSharp) { MethodCode = "public int Add(int a, int b) { return a + b; }" };
            Assert.Equal(5, method.Run("Add", new object[] { 2, 3 }));
        }

        [Fact]
        public void CSharpValueMethodTransformsValue()
        {
            var valueMethod = new CodeValueMethod(CodeLanguage.CSharp) { ValueMethodCode = "Value = Value.ToUpper() + \"!\";" };
            Assert.Equal("ABC!", valueMethod.Run("abc"));
            Assert.Equal("!", valueMethod.Run(null));
        }

        [Fact]
        public void VBExpressionAndMethodRun()
        {
            // the csproj puts a vbnc beside the tests
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Assert.True(new CodeExpression<bool>(CodeLanguage.VB) { Expression = "1 + 2 * 3 = 7" }.Run());
            var method = new CodeMethod(CodeLanguage.VB) { MethodCode = "Public Function Add(a As Integer, b As Integer) As Integer\nReturn a + b\nEnd Function" };
            Assert.Equal(5, method.Run("Add", new object[] { 2, 3 }));
            var ex = Assert.Throws<CodeCompilerException>(() => new CodeExpression<bool>(CodeLanguage.VB) { Expression = "1 +" }.Run());
            Assert.Contains("BC30201", ex.Message);
        }

        [Fact]
        public void CompileErrorGivesLineColumnAndNumber()
        {
            var expression = new CodeExpression<int>(CodeLanguage.CSharp) { Expression = "1 +" };
            var ex = Assert.Throws<CodeCompilerException>(() => expression.Run());
            Assert.Matches(@"^Compiled Line: \d+ Column: \d+ Error: CS\d+", ex.Message);
            Assert.Contains("return (1 +);", ex.SourceCode);

            var results = expression.TryRun();
            Assert.True(results.HasErrors);
            Assert.Equal(0, results.Value);
        }

        [Fact]
        public void WarningFailsTheCompile()
        {
            var method = new CodeMethod(CodeLanguage.CSharp) { MethodCode = "public int Get() { int unused = 1; return 2; }" };
            var ex = Assert.Throws<CodeCompilerException>(() => method.Run("Get", null));
            Assert.Contains("CS0219", ex.Message);
        }

        [Fact]
        public void RunErrorsNameWhatIsMissing()
        {
            var engine = new CodeEngine(CodeLanguage.CSharp);
            engine.TemplateParameters.MethodCode = "public int Get() { return 2; }";
            var notCompiled = Assert.Throws<CodeEngineException>(() => engine.RunMethod("Get", null));
            Assert.StartsWith("Code was not compiled", notCompiled.Message);

            Assert.False(engine.Compile().Errors.HasErrors);
            var noMethod = Assert.Throws<CodeEngineException>(() => engine.RunMethod("Missing", null));
            Assert.Equal("Could not find the method name defined: Missing", noMethod.Message);

            engine.TemplateParameters.ClassName = "OtherClass";
            var noClass = Assert.Throws<CodeEngineException>(() => engine.RunMethod("Get", null));
            Assert.Equal("Could not find the class type defined: OtherClass", noClass.Message);
        }

        [Fact]
        public void ObjectIsInitializedBeforeTheMethodRuns()
        {
            var engine = new CodeEngine(CodeLanguage.CSharp);
            engine.TemplateParameters.ReferenceAssemblies.Add(typeof(Counter).Assembly.Location);
            engine.TemplateParameters.MethodCode =
                "public Scripting.Tests.ScriptingTests.Counter Counter = new Scripting.Tests.ScriptingTests.Counter();\n" +
                "public int Next() { if (Counter.Start < 0) throw new ArgumentException(\"negative\"); return Counter.Start + 1; }";
            Assert.False(engine.Compile().Errors.HasErrors);

            int start = 41;
            engine.OnRunObjectInitialization += o => ((Counter)o.GetType().GetField("Counter").GetValue(o)).Start = start;
            Assert.Equal(42, engine.RunMethod("Next", null));

            start = -1;
            var ex = Assert.Throws<TargetInvocationException>(() => engine.RunMethod("Next", null));
            Assert.Equal("negative", ex.InnerException.Message);
        }
    }
}

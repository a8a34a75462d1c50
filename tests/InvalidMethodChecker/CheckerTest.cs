/*
 * Compiles small Mod classes in memory and passes them to InvalidMethodChecker, with mscorlib as
 * the only allowed assembly and System.IO and System.Net refused. A forbidden call, a native
 * method or a call into another assembly must raise InvalidProgramException naming it. A method
 * using only allowed calls must pass TryCheck.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.CSharp;
using Xunit;
using Checker = InvalidMethodChecker.InvalidMethodChecker;

namespace Tests.InvalidMethodChecker
{
    public class CheckerTest
    {
        static readonly Assembly[] ValidAssembly = { typeof(object).Assembly };
        /// <summary>
        /// System.IO.File lives in mscorlib, so the first test shows that a namespace is refused
        /// even inside an allowed assembly.
        /// </summary>
        static readonly string[] InvalidNameSpace = { "System.IO", "System.Net" };

        // A MOD assembly, compiled at test time as the game compiles MODs.
        static Assembly Compile(string body)
        {
            var parameters = new CompilerParameters { GenerateInMemory = true };
            // Referencing System.dll lets a body use Stopwatch, whose assembly is not in
            // ValidAssembly.
            parameters.ReferencedAssemblies.Add("System.dll");
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "using System; public class Mod { " + body + " }");
            Assert.False(results.Errors.HasErrors);
            return results.CompiledAssembly;
        }

        [Fact]
        public void RefusesACallIntoAForbiddenNameSpaceAndPassesACleanAssembly()
        {
            // The permitted Math.Max call comes first in the same method, so the check must go
            // past it to reach the forbidden call.
            var bad = Compile("public void Run(string path) { if (Math.Max(1, 2) > 1) System.IO.File.Delete(path); }");
            var e = Assert.Throws<InvalidProgramException>(() =>
                Checker.Check_ValidAssemblyInvalidNameSpace(ValidAssembly, InvalidNameSpace, new[] { bad }));
            Assert.Contains("System.IO.File.Delete", e.Message);

            // The switch and Math.Max stay inside mscorlib, so TryCheck returns true instead of
            // throwing.
            var clean = Compile("public int Run(int a, int b) { switch (a) { case 0: return b; case 1: return -b; } return Math.Max(a, b); }");
            Assert.True(Checker.TryCheck_ValidAssemblyInvalidNameSpace(ValidAssembly, InvalidNameSpace, new[] { clean }));
        }

        /// <summary>
        /// getpid is only declared, never called, and is refused by its name; the Stopwatch case is
        /// refused by the full name of System.dll.
        /// </summary>
        [Theory]
        [InlineData("[System.Runtime.InteropServices.DllImport(\"libc\")] static extern int getpid();", "Mod.getpid")]
        [InlineData("public long Run() { return System.Diagnostics.Stopwatch.StartNew().ElapsedTicks; }", "System, Version=")]
        public void RefusesANativeMethodAndACallIntoAnAssemblyNotAllowed(string body, string named)
        {
            var e = Assert.Throws<InvalidProgramException>(() =>
                Checker.Check_ValidAssemblyInvalidNameSpace(ValidAssembly, InvalidNameSpace, new[] { Compile(body) }));
            Assert.Contains(named, e.Message);
        }
    }
}

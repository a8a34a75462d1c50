/*
 * The run-time compiler of the game's content scripts and of MODs. Compile takes every *.cs under a
 * directory, CompileFile the given files (paths on disk, or inside the pack files through
 * umw.FileManager); both compile in memory with the C# CodeDom provider, the conditional compilation
 * symbols passed as /define, against the script API (thrtsDLL) and the base libraries, and return the
 * assembly, or null when there is nothing to compile or the compile fails (the errors go to ErrorLog).
 * ScriptCheck refuses, through InvalidMethodChecker, an assembly that calls outside the allowed
 * libraries or into a forbidden namespace (files, network, reflection, processes, native calls):
 * it throws InvalidProgramException with the list of forbidden calls.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace thrts.Script
{
    public static class Script
    {
        static readonly string[] invalidNameSpaces =
        {
            "System.IO",
            "System.Net",
            "System.Reflection",
            "System.Diagnostics",
            "System.Runtime.InteropServices",
            "Microsoft.Win32",
        };

        static IEnumerable<Assembly> ReferencedAssemblies()
        {
            return new[]
            {
                typeof(object).Assembly,
                typeof(Uri).Assembly,
                typeof(Enumerable).Assembly,
                typeof(thrts.Mission).Assembly,
            };
        }

        public static Assembly Compile(IEnumerable<string> conditionalCompilationSymbols, string modDirectory)
        {
            string directory = modDirectory.Replace('\\', Path.DirectorySeparatorChar);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            return CompileFile(conditionalCompilationSymbols, Directory.GetFiles(directory, "*.cs", SearchOption.AllDirectories));
        }

        public static Assembly CompileFile(IEnumerable<string> conditionalCompilationSymbols, string[] files)
        {
            if (files == null || files.Length == 0)
            {
                return null;
            }

            string[] sources = files.Select(file => File.Exists(file)
                ? File.ReadAllText(file)
                : Encoding.UTF8.GetString(umw.FileManager.ReadAllBytes(file))).ToArray();

            CompilerParameters parameters = new CompilerParameters();
            parameters.GenerateExecutable = false;
            parameters.GenerateInMemory = true;
            parameters.ReferencedAssemblies.AddRange(ReferencedAssemblies().Select(a => a.Location).ToArray());
            var symbols = conditionalCompilationSymbols.ToArray();
            if (symbols.Length > 0)
            {
                parameters.CompilerOptions = "/define:" + string.Join(";", symbols);
            }

            CompilerResults results;
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                results = provider.CompileAssemblyFromSource(parameters, sources);
            }

            if (results.Errors.HasErrors)
            {
                ErrorLog.WriteLine("Script compile error : " + string.Join(", ", files));
                foreach (CompilerError error in results.Errors)
                {
                    if (!error.IsWarning)
                    {
                        ErrorLog.WriteLine(error.ToString());
                    }
                }
                ErrorLog.WriteLine();
                return null;
            }
            return results.CompiledAssembly;
        }

        public static void ScriptCheck(IEnumerable<Assembly> assemblies)
        {
            InvalidMethodChecker.InvalidMethodChecker.Check_ValidAssemblyInvalidNameSpace(
                ReferencedAssemblies(),
                invalidNameSpaces,
                assemblies);
        }
    }
}

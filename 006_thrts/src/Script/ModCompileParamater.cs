/*
 * Holds the inputs for compiling a mod: its directory and the conditional compilation symbols,
 * both fixed at construction.
 */
using System.Collections.Generic;

namespace thrts.Script
{
    public class ModCompileParamater
    {
        public IEnumerable<string> ConditionalCompilationSymbols { get; private set; }
        public string ModDirectory { get; private set; }

        public ModCompileParamater(string modDirectory)
        {
            // Empty array rather than null, so callers can enumerate symbols without checking.
            this.ConditionalCompilationSymbols = new string[0];
            this.ModDirectory = modDirectory;
        }

        public ModCompileParamater(IEnumerable<string> conditionalCompilationSymbols, string modDirectory)
        {
            // Stored as given; a null argument is kept as null.
            this.ConditionalCompilationSymbols = conditionalCompilationSymbols;
            this.ModDirectory = modDirectory;
        }
    }
}

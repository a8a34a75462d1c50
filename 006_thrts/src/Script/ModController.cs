/*
 * Plain data types for the script side: MissionInformation carries a mission's name, description,
 * mode, team limits and full name, and ModCompileParameter pairs a mod directory with the
 * conditional compilation symbols used to compile it.
 */
using System.Collections.Generic;
using umw;
using umw.Extention;
using System.Reactive.Linq;
using thrts.GameCommon;
using System.Dynamic;
using System.Security;
using System.CodeDom.Compiler;

namespace thrts.Script
{
    public class MissionInformation
    {
        public string Name;
        public string Description;
        public MissionMode Mode;
        public int TheNumberOfSelectableTeams;
        public int TheNumberOfMaximumSelectablePlayersInTeam;

        public string FullName;
    }



    public class ModCompileParameter
    {
        public IEnumerable<string> ConditionalCompilationSymbols { get; private set; }
        public string ModDirectory { get; private set; }
        public ModCompileParameter(string modDirectory)
        {
            // Defaults to an empty symbol list rather than null, so callers can enumerate it
            // without a check.
            this.ConditionalCompilationSymbols = new string[0];
            this.ModDirectory = modDirectory;
        }
        public ModCompileParameter(IEnumerable<string> conditionalCompilationSymbols, string modDirectory)
        {
            // The given sequence is stored as is, with no copy or null check.
            this.ConditionalCompilationSymbols = conditionalCompilationSymbols;
            this.ModDirectory = modDirectory;
        }
    }
}

/*
 * Scans every constructor and method declared in the target assemblies, resolves each method token
 * found in their IL and checks the called method against allowed or forbidden assemblies and
 * namespace prefixes. Bodiless platform-invoke imports are flagged as well. Violations go into one
 * shared message buffer, and a single InvalidProgramException carrying them all is thrown when the
 * scan ends. The public Check_ methods choose which rule lists the private Check applies, and the
 * TryCheck_ methods turn that exception into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using InvalidMethodChecker.Resource;
using System.Reflection.Emit;

namespace InvalidMethodChecker {
    public static class InvalidMethodChecker {
        /// <summary>
        /// Returns false only for InvalidProgramException; argument errors and any other exception,
        /// such as a type load failure inside GetTypes, still propagate.
        /// </summary>
        public static bool TryCheck_ValidAssemblyInvalidNameSpace(
            IEnumerable<Assembly> validAssembly,
            IEnumerable<string> invalidNameSpace,
            IEnumerable<Assembly> targetAssembly) {
            try {
                Check_ValidAssemblyInvalidNameSpace(
                    validAssembly,
                    invalidNameSpace,
                    targetAssembly);
                return true;
            } catch (InvalidProgramException) {
                return false;
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Same contract as the method above, for the variant that also takes an allow-list of
        /// namespace prefixes.
        /// </summary>
        public static bool TryCheck_ValidAssemblyValidInvalidNameSpace(
            IEnumerable<Assembly> validAssembly,
            IEnumerable<string> validNameSpace,
            IEnumerable<string> invalidNameSpace,
            IEnumerable<Assembly> targetAssembly) {
            try {
                Check_ValidAssemblyValidInvalidNameSpace(
                    validAssembly,
                    validNameSpace,
                    invalidNameSpace,
                    targetAssembly);
                return true;
            } catch (InvalidProgramException) {
                return false;
            } catch {
                throw;
            }
        }

        /// <summary>
        /// A null rule list disables that check, and calls landing in any target assembly are
        /// exempt from every rule except invalidAssembly; errors are collected rather than thrown
        /// at once so the exception lists every violation.
        /// </summary>
        private static void Check(
            IEnumerable<Assembly> validAssembly,
            IEnumerable<Assembly> invalidAssembly,
            IEnumerable<string> validNameSpace,
            IEnumerable<string> invalidNameSpace,
            IEnumerable<Assembly> targetAssembly) {

            if (targetAssembly == null) { throw new ArgumentNullException("targetAssembly"); }

            // Each prefix becomes an anchored pattern needing a dot and at least one more
            // character, so System.IO matches System.IO.File and System.IO.Compression.ZipFile but
            // not System.IOX.File or a type named System.IO itself.
            var validNameSpaceCheck = (validNameSpace ?? Enumerable.Empty<string>()).Select(s => new Regex("^" + Regex.Escape(s) + "\\..+", RegexOptions.Compiled)).ToList();
            var invalidNameSpaceCheck = (invalidNameSpace ?? Enumerable.Empty<string>()).Select(s => new Regex("^" + Regex.Escape(s) + "\\..+", RegexOptions.Compiled)).ToList();
            var errorMessage = new StringBuilder();
            // DeclaredOnly keeps inherited members out, so each method is inspected once, in the
            // type that declares it; constructors are concatenated as MethodBase so both kinds
            // share one path.
            targetAssembly.SelectMany(a => a.GetModules().SelectMany(m => m.GetTypes().SelectMany(t => t.GetConstructors(
                BindingFlags.DeclaredOnly |
                BindingFlags.Instance |
                BindingFlags.Static |
                BindingFlags.Public |
                BindingFlags.NonPublic
                ).Concat<MethodBase>(t.GetMethods(
                BindingFlags.DeclaredOnly |
                BindingFlags.Instance |
                BindingFlags.Static |
                BindingFlags.Public |
                BindingFlags.NonPublic
                ))))).ForEach(methodBase => {

                    // Only methods with an IL body can be scanned; abstract and extern methods
                    // take the else branch.
                    if (methodBase.GetMethodBody() != null) {

                        // Keeps only instructions whose operand is a method token, such as call,
                        // callvirt, newobj and ldftn.
                        var reader = MSILReader.ReadAll(methodBase)
                        .Where(a => a.Item1.OperandType == OperandType.InlineMethod);
                        reader.ForEach(il => {
                            // The operand holds the 4-byte metadata token of the callee.
                            var methodTokan = il.Item2.ReadInt32();
                            // Passing the caller's type and method generic arguments lets tokens
                            // that refer to generic parameters resolve; constructors cannot
                            // declare their own generic arguments, so null is passed for them.
                            var calledMethod = methodBase.Module.ResolveMethod(methodTokan
                                , methodBase.DeclaringType.GetGenericArguments()
                                , (methodBase is ConstructorInfo) ? null : methodBase.GetGenericArguments());

                            // A callee from neither a valid nor a target assembly is reported, so
                            // calls between target assemblies always pass this rule.
                            if (validAssembly != null) {
                                if (
                                    !validAssembly.Contains(calledMethod.Module.Assembly) &&
                                    !targetAssembly.Contains(calledMethod.Module.Assembly)) {
                                    errorMessage.AppendLine(
                                        string.Format(
                                        ErrorMessage.FobiddenDLLMessage,
                                        calledMethod.Module.Assembly.FullName));
                                }
                            }
                            // No target exemption here: an assembly listed both as invalid and as
                            // a target is still reported.
                            if (invalidAssembly != null) {
                                if (invalidAssembly.Contains(calledMethod.Module.Assembly)) {
                                    errorMessage.AppendLine(
                                        string.Format(
                                        ErrorMessage.FobiddenDLLMessage,
                                        calledMethod.Module.Assembly.FullName));
                                }

                            }

                            if (validNameSpace != null) {
                                // Callees with no reflected type, such as module-level global
                                // functions, skip the namespace rules.
                                if (calledMethod.ReflectedType != null && calledMethod.ReflectedType.FullName != null) {
                                    // Zip pairs each compiled pattern with its source prefix, so
                                    // the first matching prefix in list order is returned, or null
                                    // when none matches.
                                    var matchNamespace = validNameSpaceCheck.Zip(validNameSpace, Tuple.Create)
                                        .Where(a => a.Item1.IsMatch(calledMethod.ReflectedType.FullName))
                                        .Select(a => a.Item2).FirstOrDefault();
                                    // A callee outside the targets whose type matches no allowed
                                    // prefix is reported.
                                    if (matchNamespace == null &&
                                        !targetAssembly.Contains(calledMethod.Module.Assembly)) {
                                        errorMessage.AppendLine(
                                        string.Format(
                                        ErrorMessage.FobiddenNameSpaceMessage,
                                        calledMethod.ReflectedType.FullName + "." + calledMethod.Name,
                                        matchNamespace));
                                    }
                                }
                            }

                            if (invalidNameSpace != null) {
                                string matchNamespace = null;
                                if (calledMethod.ReflectedType != null && calledMethod.ReflectedType.FullName != null) {
                                    // Same pairing as the allow-list, but here a match is the
                                    // violation.
                                    matchNamespace = invalidNameSpaceCheck.Zip(invalidNameSpace, Tuple.Create)
                                        .Where(a => a.Item1.IsMatch(calledMethod.ReflectedType.FullName))
                                        .Select(a => a.Item2).FirstOrDefault();
                                }
                                if (matchNamespace != null &&
                                    !targetAssembly.Contains(calledMethod.Module.Assembly)) {
                                    errorMessage.AppendLine(
                                        string.Format(
                                        ErrorMessage.FobiddenNameSpaceMessage,
                                        calledMethod.ReflectedType.FullName + "." + calledMethod.Name,
                                        matchNamespace));
                                }
                            }
                        });
                    } else {
                        // A platform invoke import runs native code that IL scanning cannot
                        // inspect, so it is reported by name.
                        if ((methodBase.Attributes & MethodAttributes.PinvokeImpl) != 0) {
                            errorMessage.AppendLine(string.Format(ErrorMessage.FobiddenMethodAttribute, methodBase.DeclaringType.FullName + "." + methodBase.Name));
                        }
                    }
                });

            // Any appended text means at least one violation.
            if (errorMessage.Length != 0) {
                throw new InvalidProgramException(errorMessage.ToString());
            }
        }

        /// <summary>
        /// All three lists are required here; the namespace allow-list and the assembly block-list
        /// are switched off by passing null.
        /// </summary>
        public static void Check_ValidAssemblyInvalidNameSpace(
            IEnumerable<Assembly> validAssembly,
            IEnumerable<string> invalidNameSpace,
            IEnumerable<Assembly> targetAssembly) {
            if (validAssembly == null) { throw new ArgumentNullException("validAssembly"); }
            if (invalidNameSpace == null) { throw new ArgumentNullException("invalidNameSpace"); }
            if (targetAssembly == null) { throw new ArgumentNullException("targetAssembly"); }

            Check(
                validAssembly: validAssembly,
                invalidAssembly: null,
                validNameSpace: null,
                invalidNameSpace: invalidNameSpace,
                targetAssembly: targetAssembly);
        }

        /// <summary>
        /// Only validAssembly is checked here; a null namespace list just disables that rule, while
        /// a null targetAssembly is rejected inside Check.
        /// </summary>
        public static void Check_ValidAssemblyValidInvalidNameSpace(
            IEnumerable<Assembly> validAssembly,
            IEnumerable<string> validNameSpace,
            IEnumerable<string> invalidNameSpace,
            IEnumerable<Assembly> targetAssembly) {
            if (validAssembly == null) { throw new ArgumentNullException("validAssembly"); }

            Check(
                validAssembly: validAssembly,
                invalidAssembly: null,
                validNameSpace: validNameSpace,
                invalidNameSpace: invalidNameSpace,
                targetAssembly: targetAssembly);
        }
    }
}

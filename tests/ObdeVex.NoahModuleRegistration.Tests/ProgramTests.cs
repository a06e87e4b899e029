using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ObdeVex.NoahModuleRegistration.Tests
{
    public class ProgramTests
    {
        static (int ExitCode, string Output) Run(params string[] args)
        {
            // Main is non-public and static, so it is found by reflection through the
            // assembly-qualified type name.
            var main = Type.GetType("ObdeVex.NoahModuleRegistration.Program, ObdeVex.NoahModuleRegistration")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var output = new StringWriter();
            var original = Console.Out;
            // Console.Out is process-wide, so it is captured here and always restored in finally.
            Console.SetOut(output);
            try
            {
                return ((int)main.Invoke(null, new object[] { args }), output.ToString());
            }
            finally
            {
                Console.SetOut(original);
            }
        }

        [Fact]
        public void RegistersTheModuleWithTheGivenArguments()
        {
            var (exitCode, output) = Run("-path", @"C:\ObdeVex\Tymp.exe", "-moduleCategory", "2",
                "-manufacturerId", "40000", "-moduleId", "7", "-name", "Tymp");

            Assert.Equal(0, exitCode);
            Assert.Contains(@"ExePath: C:\ObdeVex\Tymp.exe", output);
            Assert.Contains("ModuleName: Tymp", output);
            // 40000 does not fit a signed 16-bit value and shows as 40000 − 65536 = −25536.
            Assert.Contains("ModuleAlias: [ManufacturerId=-25536, ModuleId=7]", output);
            Assert.Contains("DataTypeCode=16, DataFmtStd=501", output);
            // This must match the program's last output line exactly.
            Assert.EndsWith("Registration to NOAH succefull" + Environment.NewLine, output);
        }

        [Fact]
        public void FailsOnAMissingRequiredArgument()
        {
            var (exitCode, output) = Run("-path", "Tymp.exe", "-moduleCategory", "2", "-moduleId", "7");

            Assert.Equal(1, exitCode);
            // With -manufacturerId missing, the run must stop before any registration data is
            // printed.
            Assert.Contains("Required Argument not found: -manufacturerId", output);
            Assert.DoesNotContain("ExePath", output);
            Assert.EndsWith("Registration to NOAH failed" + Environment.NewLine, output);
        }
    }
}

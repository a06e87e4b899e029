/*
 * Reads module settings from flag/value pairs on the command line and registers a module with NOAH
 * through the Himsa.Noah.Modules Registration class. Main first requires four arguments through
 * TryGetArg and returns exit code 1 if any is missing or cannot be parsed. Optional arguments
 * become null when absent. It then builds one RegistrationData with a fixed set of data types and
 * a single alias, registers it, and returns 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Himsa.Noah.Modules;


namespace ObdeVex.NoahModuleRegistration
{
    class Program
    {
        private const string ExecPathArg = "-path";
        private const string ModuleCategoryArg = "-moduleCategory";
        private const string ManufacturerIdArg = "-manufacturerId";
        private const string ManufacturerModuleIdArg = "-moduleId";
        private const string ButtonDllPathArg = "-buttonDll";
        private const string HelpPathArg = "-helpPath";
        private const string ModuleNameArg = "-name";
        private const string VersionArg = "-version";

        static int Main(string[] args)
        {
            Console.WriteLine("Registration to NOAH started");

            // The || short-circuits, so checking stops at the first failing required argument and
            // only that argument's message is printed.
            if (!TryGetArg(args, ExecPathArg, out string execPath) ||
                !TryGetArg(args, ModuleCategoryArg, out int moduleCategory) ||
                !TryGetArg(args, ManufacturerIdArg, out int manufacturerId) ||
                !TryGetArg(args, ManufacturerModuleIdArg, out int manufacturerModuleId))
            {
                Console.WriteLine("Registration to NOAH failed");
                return 1;
            }

            // Optional arguments go through the same helper, so a missing one still prints
            // "Required Argument not found", but the run continues and the field is set to null
            // below.
            bool isButtonDllPathSet = TryGetArg(args, ButtonDllPathArg, out string buttonDllPath);
            bool isHelpPathSet = TryGetArg(args, HelpPathArg, out string helpPath);
            bool isNameSet = TryGetArg(args, ModuleNameArg, out string name);
            bool isVersionSet = TryGetArg(args, VersionArg, out string version);

            RegistrationData modul = new RegistrationData()
            {
                ModuleName = isNameSet ? name : null,
                Version = isVersionSet ? version : null,
                ModuleCategory = moduleCategory,
                ExePath = execPath,
                ManufacturerId = manufacturerId,
                ManufacturerModuleId = manufacturerModuleId,
                ButtonDLLPath = isButtonDllPathSet ? buttonDllPath : null,
                HelpPath = isHelpPathSet ? helpPath : null,
                PrintHandler = "",
                Show = true,
                ActionMake = new List<Registration.DataType>()
                {
                    new Registration.DataType() { DataTypeCode = 1, DataFmtStd = 500},
                    new Registration.DataType() { DataTypeCode = 1, DataFmtStd = 502},
                    new Registration.DataType() { DataTypeCode = 15, DataFmtStd = 501},
                    new Registration.DataType() { DataTypeCode = 16, DataFmtStd = 501}
                },
                ActionShow = null,
                Protocols = null,
                ModuleAlias = new List<Registration.ModuleAlias>()
                {
                    new Registration.ModuleAlias()
                    {
                        // The unchecked cast keeps only the low 16 bits, so 70000 becomes 4464
                        // here while the int field above keeps 70000.
                        ManufacturerId = (short)manufacturerId,
                        ModuleId = (short)manufacturerModuleId
                    }
                },
                IMCServer = "",
                UninstallCmd = ""
            };

            // Registration is disposed whether RegisterModule returns or throws. A thrown
            // exception is not caught, so the success message and return 0 are skipped.
            using (Registration registration = new Registration())
                registration.RegisterModule(modul);

            Console.WriteLine("Registration to NOAH succefull");

            return 0;
        }

        /// <summary>
        /// Finds the flag and converts the token after it to T with the type's TypeConverter, so
        /// "-manufacturerId 12" gives 12. On a missing flag, a missing value or a failed
        /// conversion, it prints a message, sets default(T) and returns false.
        /// </summary>
        static bool TryGetArg<T>(string[] args, string arg, out T outValue)
        {
            List<string> lstArgs = args.ToList();

            if (!lstArgs.Contains(arg))
            {
                Console.WriteLine($"Required Argument not found: {arg}");
                outValue = default(T);
                return false;
            }

            // With duplicate flags only the first one counts. The next token is taken even if it
            // is another flag, so "-path -name" yields "-name" as the path.
            int argValueIndex = lstArgs.IndexOf(arg) + 1;
            if (argValueIndex >= args.Length)
            {
                Console.WriteLine($"Value for argument not found: {arg}");
                outValue = default(T);
                return false;
            }
            TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
            try
            {
                // For string the token passes through unchanged. For int, a token such as "abc"
                // makes the converter throw, and the catch below handles it.
                outValue = (T)tc.ConvertFromString(args[argValueIndex]);
            }
            catch (Exception ex)
            {
                outValue = default(T);
                Console.WriteLine($"Could not parse {arg} parameter: {args[argValueIndex]}. Exception is {ex.Message}");
                return false;
            }
            return true;
        }
    }
}

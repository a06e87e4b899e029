using System;
using System.Configuration;
using System.IO;
using System.Linq;
using ObdeVex.Common.Tools;
using Xunit;

namespace ObdeVex.Shared.Tests
{
    /// <summary>
    /// Settings class of the test assembly, shaped like the apps' designer-generated ones.
    /// </summary>
    internal sealed class UpgradeTestSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance for thread-safe access, as designer-generated settings
        /// do.
        /// </summary>
        public static UpgradeTestSettings Default { get; } = (UpgradeTestSettings)Synchronized(new UpgradeTestSettings());

        [UserScopedSetting]
        [DefaultSettingValue("default")]
        public string Carried
        {
            get { return (string)this["Carried"]; }
            set { this["Carried"] = value; }
        }
    }

    public class AssemblySettingsUpgraderTests
    {
        [Fact]
        public void UpgradeCopiesUserSettingFromPreviousVersion()
        {
            // .../<company>/<product>_<evidence>_<hash>/<version>/user.config of the test host; the
            // hash is of testhost's strong name, so other test runs on this machine share the folder.
            string currentFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string currentDir = Path.GetDirectoryName(currentFile);
            Version current = Version.Parse(Path.GetFileName(currentDir));
            // Just below the current version and above any other older one, so it is the one chosen.
            var previous = new Version(current.Major - 1, int.MaxValue, int.MaxValue, int.MaxValue);
            string previousDir = Path.Combine(Path.GetDirectoryName(currentDir), previous.ToString());

            // This finds the topmost folder that does not exist yet, so cleanup deletes only what
            // the test creates.
            string createdRoot = currentDir;
            while (!Directory.Exists(Path.GetDirectoryName(createdRoot)))
            {
                createdRoot = Path.GetDirectoryName(createdRoot);
            }
            // The prior state of the current folder and file is kept so finally can restore it.
            bool currentDirExisted = Directory.Exists(currentDir);
            byte[] currentContent = File.Exists(currentFile) ? File.ReadAllBytes(currentFile) : null;

            Directory.CreateDirectory(previousDir);
            try
            {
                File.WriteAllText(Path.Combine(previousDir, "user.config"), PreviousUserConfig("from previous version"));
                // Still the default before the upgrade, so the later value can only come from the
                // upgrade.
                Assert.Equal("default", UpgradeTestSettings.Default.Carried);

                AssemblySettingsUpgrader.UpgradeAssembliesSettings();

                Assert.Equal("from previous version", UpgradeTestSettings.Default.Carried);
                // The upgrade must also save the carried value into the current user.config.
                Assert.Contains("from previous version", File.ReadAllText(currentFile));
            }
            finally
            {
                // Cleanup restores the old file, deletes a new file, or removes the whole new
                // folder tree, depending on what existed before.
                Directory.Delete(previousDir, true);
                if (currentContent != null)
                {
                    File.WriteAllBytes(currentFile, currentContent);
                }
                else if (currentDirExisted)
                {
                    File.Delete(currentFile);
                }
                else
                {
                    Directory.Delete(createdRoot, true);
                }
            }
        }

        /// <summary>
        /// The section is named by the settings class's full name, and the handler types are
        /// assembly-qualified so the configuration system can load them.
        /// </summary>
        private static string PreviousUserConfig(string value)
        {
            string section = typeof(UpgradeTestSettings).FullName;
            return $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
    <configSections>
        <sectionGroup name=""userSettings"" type=""{typeof(UserSettingsGroup).AssemblyQualifiedName}"">
            <section name=""{section}"" type=""{typeof(ClientSettingsSection).AssemblyQualifiedName}"" allowExeDefinition=""MachineToLocalUser"" requirePermission=""false"" />
        </sectionGroup>
    </configSections>
    <userSettings>
        <{section}>
            <setting name=""Carried"" serializeAs=""String"">
                <value>{value}</value>
            </setting>
        </{section}>
    </userSettings>
</configuration>";
        }
    }
}

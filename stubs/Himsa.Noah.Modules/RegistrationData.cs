// Stand-in for the Noah host's Himsa.Noah.Modules.RegistrationData (the Noah host program is served
// by no registry): the module description that ObdeVex.NoahModuleRegistration fills in.
using System.Collections.Generic;

namespace Himsa.Noah.Modules
{
    public class RegistrationData
    {
        public string ModuleName { get; set; }
        public string Version { get; set; }
        public int ModuleCategory { get; set; }
        public string ExePath { get; set; }
        public int ManufacturerId { get; set; }
        public int ManufacturerModuleId { get; set; }
        public string ButtonDLLPath { get; set; }
        public string HelpPath { get; set; }
        public string PrintHandler { get; set; }
        public bool Show { get; set; }
        public List<Registration.DataType> ActionMake { get; set; }
        public List<Registration.DataType> ActionShow { get; set; }
        public List<int> Protocols { get; set; }
        public List<Registration.ModuleAlias> ModuleAlias { get; set; }
        public string IMCServer { get; set; }
        public string UninstallCmd { get; set; }
    }
}

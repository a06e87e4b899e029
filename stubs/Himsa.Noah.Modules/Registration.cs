// Stand-in for the Noah host's Himsa.Noah.Modules.Registration (the Noah host program is served by
// no registry): instead of registering with Noah, RegisterModule prints the registration that Noah
// would receive, one field a line.
using System;
using System.Collections;
using System.Linq;

namespace Himsa.Noah.Modules
{
    public class Registration : IDisposable
    {
        public class DataType
        {
            public int DataTypeCode { get; set; }
            public int DataFmtStd { get; set; }

            public override string ToString() => $"DataTypeCode={DataTypeCode}, DataFmtStd={DataFmtStd}";
        }

        public class ModuleAlias
        {
            public short ManufacturerId { get; set; }
            public short ModuleId { get; set; }

            public override string ToString() => $"ManufacturerId={ManufacturerId}, ModuleId={ModuleId}";
        }

        public void RegisterModule(RegistrationData data)
        {
            foreach (var property in typeof(RegistrationData).GetProperties())
            {
                object value = property.GetValue(data);
                string text = value is IList list
                    ? "[" + string.Join("; ", list.Cast<object>()) + "]"
                    : value?.ToString() ?? "(null)";
                Console.WriteLine($"{property.Name}: {text}");
            }
        }

        public void Dispose()
        {
        }
    }
}

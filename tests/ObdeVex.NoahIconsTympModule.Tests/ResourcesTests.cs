using System.Globalization;
using ObdeVex.NoahIconsTympModule.Properties;
using Xunit;

namespace ObdeVex.NoahIconsTympModule.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ModuleDescriptionIsReadThroughTheDesignerClass()
        {
            // LCID 1031 is de-DE; the property is read under that culture.
            Resources.Culture = CultureInfo.GetCultureInfo(1031);

            Assert.Equal("ObdeVex Tympanometry Module", Resources.moduleDescription1031);
        }
    }
}

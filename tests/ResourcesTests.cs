/*
 * Checks that every public static string property of the generated Resources class is non-empty,
 * and that the adding-media format method puts the count, the total and the file name in the
 * message.
 */
using System.Reflection;

using ImportAVCHDDll.Properties;

using Xunit;

namespace ImportAVCHDDll.Tests {
    public class ResourcesTests {
        [Fact]
        public void WindowStringsResolveFromTheShippedResx() {
            foreach (PropertyInfo property in typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)) {
                if (property.PropertyType == typeof(string)) {
                    Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);
                }
            }

            Assert.Equal("Adding media 3 of 10: 00002.MTS", Resources.ImportAVCHDDllAddingMediaNumMessageFormat(3u, 10u, "00002.MTS"));
        }
    }
}

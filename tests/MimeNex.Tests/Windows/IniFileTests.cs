using System;
using System.IO;
using System.Text;
using MimeNex.Windows;
using Xunit;

namespace MimeNex.Tests.Windows
{
    public class IniFileTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "inifile-" + Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void ReadsKeysOfTheirSectionIgnoringCase()
        {
            File.WriteAllText(path, string.Join("\r\n", new[]
            {
                "Provider=vor jeder Sektion",
                "[Connection]",
                "; Provider=auskommentiert",
                "  provider = Microsoft.Jet.OLEDB.4.0  ",
                "DataSource=\"C:\\Praxis\\daten.mdb\"",
                "Password=",
                "[ Standardwerte ]",
                "Ort=Köln",
                "DataSource=andere Sektion",
                "[connection]",
                "UserID=zweite Sektion gleichen Namens"
            }), Encoding.UTF8);
            var ini = new IniFile(path);

            Assert.Equal("Microsoft.Jet.OLEDB.4.0", ini.GetString("CONNECTION", "Provider", "x"));
            Assert.Equal("C:\\Praxis\\daten.mdb", ini.GetString("Connection", "DataSource", "x"));
            Assert.Equal("", ini.GetString("Connection", "Password", "x"));
            Assert.Equal("Köln", ini.GetString("standardwerte", "ORT", "x"));

            // Missing keys and sections give the default; only the first section of a name counts.
            Assert.Equal("Standard", ini.GetString("Connection", "SystemDatabase", "Standard"));
            Assert.Equal("Standard", ini.GetString("Fehlt", "Provider", "Standard"));
            Assert.Equal("Standard", ini.GetString("Connection", "UserID", "Standard"));
        }

        [Fact]
        public void AMissingFileGivesTheDefault()
        {
            Assert.Equal("heilpraxis.mdb", new IniFile(path).GetString("Connection", "DataSource", "heilpraxis.mdb"));
        }
    }
}

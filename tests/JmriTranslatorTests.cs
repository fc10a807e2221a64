/*
 * Loads a translation dictionary through the JmriTranslator singleton and checks lookups on it,
 * then round-trips a dictionary and its version string through DALJmriTranslator.
 */
using System.Collections.Generic;
using System.IO;
using LibDccDomain;
using Xunit;

namespace Program.Tests
{
    public class JmriTranslatorTests
    {
        [Fact]
        public void TranslateReplacesTheWidestKeyAndFollowsAliases()
        {
            string strFile = Path.GetTempFileName();
            File.WriteAllLines(strFile, new[] { "// Version 3", "Speed;Vitesse", "Speed Table;Table de vitesse", "Vstart;>>Start Volts", "Start Volts;Tension de démarrage" });
            JmriTranslator.Instance.LoadDictionaryFromFile(strFile);

            Assert.Equal("Tension de démarrage", JmriTranslator.Instance.Translate("Vstart"));
            // "Speed Table 2" matches both "Speed" and "Speed Table"; the longer key wins, giving
            // "Table de vitesse 2" rather than "Vitesse Table 2".
            Assert.Equal("Table de vitesse 2", JmriTranslator.Instance.Translate("Speed Table 2"));
            Assert.Equal("Vitesse max", JmriTranslator.Instance.Translate("Speed max"));
            // Text with no matching key comes back unchanged.
            Assert.Equal("Lumière", JmriTranslator.Instance.Translate("Lumière"));
        }

        [Fact]
        public void DictionarySavedThenLoadedGivesItBack()
        {
            string strFile = Path.GetTempFileName();
            // The value "Feux; avant" and the version "1.2;beta" both hold the ";" separator, so
            // the round trip checks that they survive it.
            Dictionary<string, string> dic = new Dictionary<string, string> { { "Light", "Feux" }, { "Sound", ">>Light" }, { "Headlight", "Feux; avant" } };
            DALJmriTranslator.SaveDictionaryInFile(dic, "1.2;beta", strFile);
            string strVersion;
            Assert.Equal(dic, DALJmriTranslator.LoadDictionaryFromFile(strFile, out strVersion));
            Assert.Equal("1.2;beta", strVersion);
            // A missing file gives an empty dictionary and the version "?" rather than an
            // exception.
            Assert.Empty(DALJmriTranslator.LoadDictionaryFromFile(strFile + ".absent", out strVersion));
            Assert.Equal("?", strVersion);
        }
    }
}

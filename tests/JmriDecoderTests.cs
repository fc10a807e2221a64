/*
 * Loads JMRI decoder definitions from a temporary folder built by MakeFolder and checks what
 * DALJmriDccDecoder produces: decoders, progress, stacked loading errors, and a decoder saved and
 * then loaded again. Problems in a file are recorded in LoadingErrorStack as report entries
 * instead of being thrown, so the tests inspect that stack after loading. ALPHA covers most of the
 * elements that are read, and BETA is a minimal second decoder.
 */
using System.Collections.Generic;
using System.IO;
using ElviMex.Utils;
using LibDccDomain;
using Xunit;

namespace Program.Tests
{
    public class JmriDecoderTests
    {
        /// <summary>
        /// Each time the loader sets Value, the bar can ask that same loader to stop. This shows
        /// how many files were processed before the stop took effect.
        /// </summary>
        private class ProgressBar : IProgressBar
        {
            private int _iValue;
            public DALJmriDccDecoder StopAfterEachFile;
            public int Value { get { return _iValue; } set { _iValue = value; if (StopAfterEachFile != null) StopAfterEachFile.StopLoadingFile(); } }
            public int MinimumValue { get; set; }
            public int MaximumValue { get; set; }
        }

        /// <summary>
        /// Besides the family and its variables, ALPHA sets the index CVs and cvFirst through
        /// constants. It also has a bit mask on CV29, value ranges, a speed table start, an indexed
        /// variable, a factory reset and an include whose href ends in acme/common.xml.
        /// </summary>
        private const string ALPHA = @"<?xml version='1.0' encoding='utf-8'?>
<decoder-config xmlns:xi='http://www.w3.org/2001/XInclude'>
  <version author='Atelier' version='1'/>
  <decoder>
    <family name='Alpha' mfg='Acme' lowVersionID='12'>
      <model model='Alpha 21' numFns='8'>
        <output name='1' label='Feux AV' maxcurrent='100mA'/>
        <output name='2' label='Feux AR' maxcurrent='100mA'/>
      </model>
      <model model='Alpha 22' numFns='6'/>
    </family>
    <variables>
      <constant item='PICV' default='31'/>
      <constant item='SICV' default='32'/>
      <constant item='cvFirst' default='false'/>
      <variable CV='3' label='Accel' default='5'><decVal min='0' max='200'/></variable>
      <variable CV='4' label='Decel' default='5'/>
      <variable CV='29' mask='XXVXXXXX' label='Long address' default='6'/>
      <variable CV='33' label='F0(f) output' default='1'/>
      <variable CV='67' label='Table de vitesse'><speedTableVal/></variable>
      <ivariable CV='257' PI='16' SI='0' label='Volume' default='40'><indexedVal min='0' max='64'/></ivariable>
      <xi:include href='http://jmri.org/xml/decoders/acme/common.xml'/>
    </variables>
    <resets><factReset label='Usine' CV='8' default='8'/></resets>
  </decoder>
</decoder-config>";

        private const string BETA = @"<decoder-config><decoder>
  <family name='Beta' mfg='Acme'><model model='Beta 1'/></family>
  <variables><variable CV='1' label='Adresse' default='3'/></variables>
  <resets/>
</decoder></decoder-config>";

        /// <summary>
        /// Writes three top-level XML files, one of them the decoder index rather than a decoder.
        /// It also writes the acme/common.xml that ALPHA's include resolves to, which supplies CV5.
        /// </summary>
        private static string MakeFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(strFolder, "acme"));
            File.WriteAllText(Path.Combine(strFolder, "Acme_Alpha.xml"), ALPHA);
            File.WriteAllText(Path.Combine(strFolder, "Acme_Beta.xml"), BETA);
            File.WriteAllText(Path.Combine(strFolder, "decoderIndex.xml"), "<decoderIndex-config><decoderIndex/></decoderIndex-config>");
            File.WriteAllText(Path.Combine(strFolder, "acme", "common.xml"), "<variables><variable CV='5' label='Vmax' default='200'/></variables>");
            return strFolder;
        }

        [Fact]
        public void LoadAllFilesReadsTheDecodersOfTheFolder()
        {
            string strFolder = MakeFolder();
            ProgressBar progressBar = new ProgressBar();
            DALJmriDccDecoder dal = new DALJmriDccDecoder(strFolder, progressBar);
            List<JmriDccDecoder> listDecoders = dal.LoadAllFiles(true);

            // Only the two decoder files produce decoders, yet progress counts all three top-level
            // XML files. The index file adds a Warning entry rather than failing the load.
            Assert.Equal(2, listDecoders.Count);
            Assert.Equal(3, progressBar.MaximumValue);
            Assert.Equal(3, progressBar.Value);
            DALDccDecoderJmriLoadingError warning = Assert.Single(dal.LoadingErrorStack);
            Assert.Equal(TreeViewReportStatus.Warning, warning.Status);
            Assert.Contains("decoderIndex.xml", warning.Title);

            // Model name lookup ignores case. The family summary shows the common prefix of the
            // two model names, Alpha 2, followed by an ellipsis.
            JmriDccDecoder alpha = listDecoders.Find(JmriDccDecoder.ByModelName("alpha 22"));
            Assert.Equal("Alpha [ Alpha 2... ]", alpha.FamilyWithModelsInfo);
            Assert.Same(alpha, listDecoders.Find(JmriDccDecoder.ByManufacturerAndFamily("Acme", "Alpha")));
            Assert.Equal(2, alpha.ListModels[0].ListOutput.Count);
            Assert.Equal(new int?[] { 31, 32 }, new[] { alpha.PrimaryIndexCV, alpha.SecondaryIndexCV });
            Assert.False(alpha.IndexedFirstCV);
            // Variables come back ordered by CV number, so CV5 from the included file lands
            // between CV4 and CV29.
            Assert.Equal(new[] { 3, 4, 5, 29, 33, 67, 257 }, alpha.ListVariablesCV.ConvertAll(v => v.CV).ToArray());
            Assert.Equal(200, alpha.GetCV(5).DefaultValue);
            Assert.Equal(new[] { 200, 64 }, new[] { alpha.GetCV(3).MaximumValue, alpha.GetCV(257).MaximumValue });
            // The mask XXVXXXXX marks the third character from the left, which is bit 5, worth 32.
            Assert.Equal(32, Utils.GetCvValueForFirstBitUsed(alpha.GetCV(29).BitUsed));
            Assert.Equal(16, alpha.GetCV(257).PrimaryIndex);
            // Formatting puts the CV first, then the primary index and the secondary index.
            Assert.Equal("257.16.0", string.Format("{0}", alpha.GetCV(257)));
            // The label F0(f) output is turned into a French function name.
            Assert.Equal("F0 en avant", alpha.GetCV(33).FunctionName);
            Assert.False(alpha.ContainsCV(2));
            // GetCV on an absent CV returns an object with primary index -1 instead of null, so
            // only ContainsCV tells whether the CV is present.
            Assert.Equal(-1, alpha.GetCV(2).PrimaryIndex);
            Assert.True(alpha.StandardBasicSpeedCurve && alpha.StandardSpeedCurve && alpha.StandardMappingFunctions);
            Assert.Equal(67, alpha.FirstCvForSpeedTable);
            Assert.Equal(8, Assert.Single(alpha.ListFactoryResets).DccAction.CvValue);
        }

        [Fact]
        public void ExcludedStoppedAndFastLoadedFiles()
        {
            string strFolder = MakeFolder();
            string strAlpha = Path.Combine(strFolder, "Acme_Alpha.xml");
            DALJmriDccDecoder dal = new DALJmriDccDecoder(strFolder, null);
            // A path in the exclusion list is skipped, leaving only Beta.
            List<JmriDccDecoder> listDecoders = dal.LoadAllFiles(true, new[] { strAlpha });
            Assert.Equal("Beta", Assert.Single(listDecoders).Family);

            // Fast loading reads only the given files, so the index file never reaches the error
            // stack.
            Assert.Equal("Alpha", Assert.Single(dal.LoadFilesForFastLoad(new[] { strAlpha })).Family);
            Assert.Empty(dal.LoadingErrorStack);

            ProgressBar progressBar = new ProgressBar();
            DALJmriDccDecoder dalStopped = new DALJmriDccDecoder(strFolder, progressBar);
            progressBar.StopAfterEachFile = dalStopped;
            dalStopped.LoadAllFiles(true);
            // The first update of Value stops the loader, so loading ends after one file.
            Assert.Equal(1, progressBar.Value);
        }

        [Fact]
        public void LoadingErrorsAreStackedWithoutException()
        {
            string strFolder = MakeFolder();
            DALJmriDccDecoder dal = new DALJmriDccDecoder(strFolder, null);
            string strFile = Path.Combine(strFolder, "faulty.xml");

            File.WriteAllText(strFile, "pas du XML");
            // Text that is not XML, and a family with no model, each make LoadFile return null and
            // add one withDetails entry to the stack.
            Assert.Null(dal.LoadFile(strFile));
            File.WriteAllText(strFile, "<decoder-config><decoder><family name='Sans modèle'/></decoder></decoder-config>");
            Assert.Null(dal.LoadFile(strFile));
            Assert.Equal(2, dal.LoadingErrorStack.Count);
            Assert.All(dal.LoadingErrorStack, error => Assert.Equal(TreeViewReportStatus.withDetails, error.Status));

            // A non-numeric numFns and a missing included file do not stop the load. The model
            // falls back to 4 functions, CV5 is absent, and each problem adds its own entry naming
            // the attribute or the file.
            File.WriteAllText(strFile, ALPHA.Replace("numFns='8'", "numFns='huit'").Replace("acme/common.xml", "acme/absent.xml"));
            JmriDccDecoder decoder = dal.LoadFile(strFile);
            Assert.Equal(4, decoder.ListModels[0].NumberOfFunctions);
            Assert.False(decoder.ContainsCV(5));
            Assert.Equal(4, dal.LoadingErrorStack.Count);
            Assert.Contains("numFns", dal.LoadingErrorStack[2].Messages[0]);
            Assert.Contains("absent.xml", dal.LoadingErrorStack[3].Messages[0]);

            DALJmriDccDecoder dalNoFolder = new DALJmriDccDecoder(Path.Combine(strFolder, "absent"), null);
            Assert.Empty(dalNoFolder.LoadAllFiles(true));
            // A folder that does not exist gives an empty list and one entry whose title quotes
            // the folder path.
            Assert.Equal("Le répertoire des décodeurs JMRI '" + Path.Combine(strFolder, "absent") + "' ne semble pas valide.", Assert.Single(dalNoFolder.LoadingErrorStack).Title);
        }

        [Fact]
        public void SavedDecoderIsLoadedBack()
        {
            string strFolder = MakeFolder();
            DALJmriDccDecoder dal = new DALJmriDccDecoder(strFolder, null);
            // Adds, before the include, an indexed variable that has a primary index but no SI
            // attribute, so the saved copy also has to handle a missing secondary index.
            File.WriteAllText(Path.Combine(strFolder, "Acme_Alpha.xml"), ALPHA.Replace("<xi:include", "<ivariable CV='258' PI='16' label='Son'/><xi:include"));
            JmriDccDecoder alpha = dal.LoadFile(Path.Combine(strFolder, "Acme_Alpha.xml"));
            string strSaved = Path.Combine(strFolder, "saved", "Acme_Alpha_copie.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(strSaved));

            dal.SaveFile(strSaved, alpha, "Atelier", 12, 67);
            JmriDccDecoder copy = dal.LoadFile(strSaved);
            // That variable is written with CVName 16.258: primary index, then CV, with no
            // secondary part.
            Assert.Contains("CVName=\"16.258\"", File.ReadAllText(strSaved));

            // The reloaded copy matches field by field: family, manufacturer, first model, index
            // CV, speed table start, each variable's address, bits and range, and the factory
            // reset.
            Assert.Empty(dal.LoadingErrorStack);
            Assert.Equal(new[] { "Alpha", "Acme", "Alpha 21" }, new[] { copy.Family, copy.Manufacturer, copy.ListModels[0].Name });
            Assert.Equal(alpha.PrimaryIndexCV, copy.PrimaryIndexCV);
            Assert.Equal(67, copy.FirstCvForSpeedTable);
            Assert.Equal(alpha.ListVariablesCV.Count, copy.ListVariablesCV.Count);
            for (int i = 0; i < alpha.ListVariablesCV.Count; i++)
            {
                JmriVariable expected = alpha.ListVariablesCV[i], actual = copy.ListVariablesCV[i];
                Assert.Equal(expected.CvAddressFull, actual.CvAddressFull);
                Assert.Equal(expected.BitUsed, actual.BitUsed);
                Assert.Equal(new[] { expected.MinimumValue, expected.MaximumValue, expected.DefaultValue },
                    new[] { actual.MinimumValue, actual.MaximumValue, actual.DefaultValue });
            }
            JmriFactReset reset = Assert.Single(copy.ListFactoryResets);
            Assert.Equal(new object[] { "Usine", 8, 8 }, new object[] { reset.Label, reset.DccAction.CvAddress, reset.DccAction.CvValue });
        }
    }
}

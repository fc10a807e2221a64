/*
 * Tests three file data classes on temporary paths: a CV dictionary written and read back through
 * DALJmriDecoderData, a semicolon-separated manufacturer list, and the CSV export of loco file
 * rows.
 */
using System.Collections.Generic;
using System.IO;
using LibDccDomain;
using Xunit;

namespace Program.Tests
{
    public class DataFileTests
    {
        [Fact]
        public void DecoderDataWrittenThenRead()
        {
            string strFile = Path.GetTempFileName();
            DALJmriDecoderData dal = new DALJmriDecoderData();
            Dictionary<int, int> dicCv = new Dictionary<int, int> { { 1, 3 }, { 29, 6 }, { 257, 40 } };
            Assert.True(dal.WriteFile(dicCv, strFile));
            Assert.Equal(dicCv, dal.ReadFile(strFile));

            // A file whose only section is [Autre] makes ReadFile return null, even though it
            // holds a CV line.
            File.WriteAllLines(strFile, new[] { "[Autre]", "CV1=3" });
            Assert.Null(dal.ReadFile(strFile));
        }

        [Fact]
        public void ManufacturerListSkipsMalformedLines()
        {
            string strFile = Path.GetTempFileName();
            // The middle line has no separators and is skipped. That leaves two manufacturers, and
            // the second keeps its numeric code 151.
            File.WriteAllLines(strFile, new[] { "Lenz;99;Allemagne", "ligne mal formée", "ESU;151;Allemagne" });
            List<NmraManufacturer> listMfg = new DALNmraManufacturerDecoderList(strFile).LoadManufacturerList();
            Assert.Equal(new[] { "Lenz", "ESU" }, listMfg.ConvertAll(m => m.Name).ToArray());
            Assert.Equal(151, listMfg[1].Code);
        }

        [Fact]
        public void LocoFileListIsExportedInsideTheFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(strFolder);
            DALLocoFileList dal = new DALLocoFileList();
            dal.InitColumnsAndHeaders("Nom", "Adresse");
            dal.AddLine(new List<string> { "BB 9201", "9201" });
            dal.SaveList(strFolder);
            // The header and each row end with a trailing semicolon, and the exported file always
            // gets the same name inside the given folder.
            Assert.Equal(new[] { "Nom;Adresse;", "BB 9201;9201;" }, File.ReadAllLines(Path.Combine(strFolder, "Extract des fiches locos.csv")));
        }
    }
}

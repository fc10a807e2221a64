/*
 * Exercises DALJmriLocoFile against XML files in a fresh temporary folder: saving, finding,
 * reloading, status updates and removal, plus the error report built while loading. MakeLoco
 * builds each locomotive, and DccTranslator turns its address into CV actions. Reloaded files can
 * then be checked through CalculatedIdFromCvList and their CV list. LocoFileSearcher is tested on
 * an in-memory list, by words and by address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElviMex.Utils;
using LibDccDomain;
using Xunit;

namespace Program.Tests
{
    public class LocoFileTests
    {
        private static LocoFile MakeLoco(string strName, string strComment, int iAddress)
        {
            LocoFile locoFile = new LocoFile { Name = strName, Comment = strComment, Author = "Atelier", LocomotiveType = "Diesel",
                LocomotiveManufacturer = "Roco", LocomotiveOwner = "", DccDecoderFamilyName = "Alpha", DccDecoderModel = "Alpha 21", Status = LocoStatus.Operational };
            // The address becomes the CV actions that CalculatedIdFromCvList reads back; for 6740
            // they number three, since the test expects four after one extra action is added.
            locoFile.DccActionsList = new DccTranslator().TranslateLocomotiveID(iAddress, 6);
            return locoFile;
        }

        private static string TempFolder()
        {
            // This only builds a path and does not create the folder, so the DAL must create it on
            // the first save, and loading before that reports a fatal error.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        [Fact]
        public void SavedLocoFileIsFoundUpdatedAndRemoved()
        {
            string strFolder = TempFolder();
            DALJmriLocoFile dal = new DALJmriLocoFile(strFolder);
            // The comment holds a CR LF pair and accented letters, which must come back unchanged
            // after the XML round trip.
            LocoFile locoFile = MakeLoco("BB 67400", "Dépôt de Nevers\r\nrévisée", 6740);
            // CV 257 with indexes 16 and 0 checks that a three-part address is saved and found
            // again as "257.16.0".
            locoFile.DccActionsList.Add(new DccAction(257, 16, 0, 40));
            dal.SaveLocoFile(locoFile);

            Assert.True(File.Exists(Path.Combine(strFolder, "BB 67400.xml")));
            Assert.True(dal.LocoFileAlreadyExistInMainFolder(locoFile));
            LocoFile loaded = Assert.Single(dal.LoadAllLocoFiles());
            Assert.Equal(new[] { "BB 67400", "Dépôt de Nevers\r\nrévisée", "Atelier", "Diesel", "Roco", "Alpha", "Alpha 21" },
                new[] { loaded.Name, loaded.Comment, loaded.Author, loaded.LocomotiveType, loaded.LocomotiveManufacturer, loaded.DccDecoderFamilyName, loaded.DccDecoderModel });
            Assert.Equal(6740, loaded.CalculatedIdFromCvList);
            Assert.Equal("257.16.0", loaded.DccActionsList.Find(DccAction.ByCvPiSiAddresses(257, 16, 0)).CvAddressFull);
            Assert.Empty(dal.LoadingErrorReport);

            // The status change rewrites the file; the assertions that follow show it keeps the
            // comment and all four CV actions.
            dal.UpdateLocoFileStatus(loaded, LocoStatus.Maintenance);
            LocoFile updated = Assert.Single(dal.LoadAllLocoFiles());
            Assert.Equal(LocoStatus.Maintenance, updated.Status);
            Assert.Equal(loaded.Comment, updated.Comment);
            Assert.Equal(4, updated.DccActionsList.Count);

            dal.RemoveLocoFile(updated);
            Assert.False(dal.LocoFileAlreadyExistInMainFolder(locoFile));
            Assert.Empty(dal.LoadAllLocoFiles());
        }

        [Fact]
        public void LoadingErrorsAreReported()
        {
            string strFolder = TempFolder();
            DALJmriLocoFile dal = new DALJmriLocoFile(strFolder);
            Assert.Empty(dal.LoadAllLocoFiles());
            Assert.Equal(TreeViewReportStatus.FATALERROR, Assert.Single(dal.LoadingErrorReport).Status);

            dal.SaveLocoFile(MakeLoco("CC 72000", "", 72));
            string strFile = Path.Combine(strFolder, "CC 72000.xml");
            // Replacing the value "72" with text makes one CV unreadable; the file is still loaded
            // with that CV at 0, and the fault is reported as an ERROR.
            File.WriteAllText(strFile, File.ReadAllText(strFile).Replace("value=\"72\"", "value=\"soixante\""));
            // An empty root lacks the locomotive element and is reported as an ERROR, while an
            // unclosed root cannot be parsed and is skipped with a FATALERROR.
            File.WriteAllText(Path.Combine(strFolder, "vide.xml"), "<locomotive-config/>");
            File.WriteAllText(Path.Combine(strFolder, "casse.xml"), "<locomotive-config>");

            LocoFile loaded = Assert.Single(dal.LoadAllLocoFiles());
            Assert.Equal(0, loaded.DccActionsList.Find(DccAction.ByCvAddress(1)).CvValue);
            List<TreeViewReportStructure> listErrors = dal.LoadingErrorReport;
            Assert.Equal(3, listErrors.Count);
            Assert.Contains(listErrors, e => e.Status == TreeViewReportStatus.FATALERROR && e.Title == "Un problème est survenu lors du chargement du fichier '"
                + Path.Combine(strFolder, "casse.xml") + "' ; le fichier a été ignoré pour le motif suivant :\n" + e.Messages[0]);
            Assert.Contains(listErrors, e => e.Status == TreeViewReportStatus.ERROR && e.Title == "ERREUR : le fichier JMRI 'vide.xml' ne semble pas valide.\n"
                + "Le tag 'locomotive' caractérisant le type de fichier est inexistant." && e.Messages[0] == "ERREUR : Aucun attribut 'locomotive' trouvé.");
            Assert.Contains(listErrors, e => e.Status == TreeViewReportStatus.ERROR && e.Messages.Contains("Value : soixante")
                && e.Title == "ERREUR LORS DU TRAITEMENT DE L'ATTRIBUT XML 'value' ; Valeur inattendue rencontrée.");

            // The path sits under an existing file, so its folder cannot be created and the save
            // throws with the folder named in the message.
            string strNoFolder = Path.Combine(strFile, "locos");
            Exception exception = Assert.ThrowsAny<Exception>(() => new DALJmriLocoFile(strNoFolder).SaveLocoFile(MakeLoco("BB 8100", "", 81)));
            Assert.Equal("Impossible de créer le répertoire principal des fiches locomotives '" + strNoFolder + "'.", exception.Message);
            File.Delete(strFile);
            // Once the file is gone, the update neither recreates it nor throws; it adds a fourth
            // entry to the report.
            dal.UpdateLocoFileStatus(loaded, LocoStatus.Maintenance);
            Assert.False(File.Exists(strFile));
            Assert.Equal(4, dal.LoadingErrorReport.Count);
        }

        [Fact]
        public void ResearchByWordsKeepsTheBestScoreAndByAddressTheMatchingCvs()
        {
            // The second locomotive's comment also holds "série" and "BB 9200", so the first query
            // checks that only the best score is kept.
            List<LocoFile> listLocos = new List<LocoFile>
            {
                MakeLoco("Série BB 9200", "", 9201),
                MakeLoco("CC 6500", "Même série que la BB 9200", 6501),
                MakeLoco("Autorail X 2800", "", 3),
            };
            Assert.Same(listLocos[0], Assert.Single(LocoFileSearcher.ApplyResearch(listLocos, "serie 9200")));
            // The query matches "Même" in a comment regardless of case and accents.
            Assert.Same(listLocos[1], Assert.Single(LocoFileSearcher.ApplyResearch(listLocos, "MEME")));
            // All three share the type "Diesel" set by MakeLoco, so a word found in that field
            // matches each one.
            Assert.Equal(3, LocoFileSearcher.ApplyResearch(listLocos, "Diesel").Count);
            Assert.Empty(LocoFileSearcher.ApplyResearch(listLocos, "vapeur"));

            // Addresses match through the CVs: 6501 picks only its locomotive, and 3 finds only
            // the railcar.
            Assert.Same(listLocos[1], Assert.Single(LocoFileSearcher.ApplyResearch(listLocos, 6501)));
            Assert.Same(listLocos[2], Assert.Single(LocoFileSearcher.ApplyResearch(listLocos, 3)));
        }
    }
}

/*
 * Contract for loco-file storage: load all files or one by path, save, remove, change status,
 * detect a duplicate in the main folder, and expose the errors gathered while loading.
 */
using System.Collections.Generic;
using ElviMex.Utils;

namespace LibDccDomain
{
    public interface IDALLocoFile
    {
        List<TreeViewReportStructure> LoadingErrorReport { get; }
        List<LocoFile> LoadAllLocoFiles();
        LocoFile LoadLocoFile(string locoFilePath);
        void SaveLocoFile(LocoFile locoFile);
        void RemoveLocoFile(LocoFile locoFile);
        void UpdateLocoFileStatus(LocoFile locoFile, LocoStatus newStatus);
        bool LocoFileAlreadyExistInMainFolder(LocoFile locoFile);
    }
}

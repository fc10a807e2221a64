/*
 * Lists the export formats and the contract for writing one loco file into a folder, with a
 * matching save-dialog filter.
 */
using ElviMex.Utils;

namespace LibDccDomain
{
    public enum ExporterFormat
    {
        Html,
        Pdf,
        Csv
    }

    public interface ILocoFileExporter
    {
        void ExportLocoFile(LocoFile locoFile, string folderPath);
        string SaveFileDialogFilter { get; }
    }
}

/*
 * Wraps an error from loading a JMRI decoder as a report tree node. A title alone passes status
 * termError to the base, and a title with messages passes withDetails along with those messages.
 */
using ElviMex.Utils;

namespace LibDccDomain
{
    public class DALDccDecoderJmriLoadingError : TreeViewReportStructure
    {
        // Constructors
        public DALDccDecoderJmriLoadingError()
        {
        }

        public DALDccDecoderJmriLoadingError(string title)
        : base(title, TreeViewReportStatus.termError)
        {
        }

        public DALDccDecoderJmriLoadingError(string title, params string[] messages)
        : base(title, TreeViewReportStatus.withDetails, messages)
        {
        }
    }
}

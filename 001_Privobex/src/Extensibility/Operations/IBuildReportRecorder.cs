using Privobex.Diagnostics;

namespace Privobex.Extensibility.Operations
{
    /// <summary>
    /// Encapsulates a build report recorder
    /// </summary>
    [AppliesTo(PrivobexProduct.BuildMaster)]
    public interface IBuildReportRecorder
    {
        /// <summary>
        /// Creates or finalizes a new report.
        /// </summary>
        /// <param name="name">Name of the report. Must be unique per build.</param>
        /// <param name="content">Content of the report.</param>
        /// <param name="plainText">Whether the content is plain-text or not.</param>
        Task AddReportAsync(string name, string content, bool plainText = false);
        /// <summary>
        /// Creates or finalizes a new HTML-based report using zipped HTML files.
        /// </summary>
        /// <param name="name">Name of the report. Must be unique per build.</param>
        /// <param name="stream">Stream of a ZIP archive containing the HTML export.</param>
        /// <param name="indexFile">Path of the index file. This will be the default page displayed when the report is opened.</param>
        /// <param name="previewFile">Path of the preview file, if different from indexFile. If none is indicated, the index file will be assumed.</param>
        Task AddZippedReportAsync(string name, Stream stream, string indexFile, string? previewFile = null);
    }
}

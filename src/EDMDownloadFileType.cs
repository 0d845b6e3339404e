/*
 * Lists download output kinds in declaration order, None 0, PSD 1, up to CompareResultsReport 20.
 * Inserting a member shifts every later number.
 */
namespace DM2WebDB
{
    public enum EDMDownloadFileType
    {
        None,
        PSD,
        WINZIP,
        RestoreToInBox,
        NormalRestore,
        MultiFileDownload,
        HTMLPreview,
        CVExportFileAnalyticsReport,
        CVExportEmailAnalyticsReport,
        CVExportFileDiscoveryReport,
        CVExportEmailDiscoveryReport,
        CVExportFileDuplicateReport,
        DataCubeExport,
        CVReviewSetExport,
        RestoreToWebServer,
        CustomLocationPST,
        SharepointToCustomLocation,
        RestoreEmailToXml,
        PDF,
        ConvertImapXmlToCIFormat,
        CompareResultsReport
    }
}

/// <summary>
/// Failure codes for content loading: JSON, file and download failures, missing info or files, and
/// exhausted retries.
/// </summary>
public enum ErrorContentCode
{
    LoadSystemJsonFail = 1,
    LoadDocumentJsonFail = 2,
    LoadRemoteJsonFail = 3,
    DownloadFail = 4,
    LoadSystemFileFail = 5,
    LoadDocumentFileFail = 6,
    LoadRemoteFileFail = 7,
    InfoNotFound = 8,
    FileNotFound = 9,
    DownloadRetryMax = 10
}

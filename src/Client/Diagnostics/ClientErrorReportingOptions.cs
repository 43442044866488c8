namespace Client.Diagnostics
{
    /// <summary>
    /// Settings for client error reporting; a blank project id turns reporting off.
    /// </summary>
    public sealed class ClientErrorReportingOptions
    {
        public ClientErrorReportingOptions(string projectId)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }

        public bool IsEnabled => !string.IsNullOrWhiteSpace(ProjectId);
    }
}

namespace RDS
{
    /// <summary>
    /// The step DirectoryWorker reports; QueryingInfo comes first, so a new WorkerStatus starts on
    /// it.
    /// </summary>
    public enum WorkerOperation
    {
        QueryingInfo,
        QueryingOUs,
        QueryingUsers,
        QueryingGroups,
        Uploading,
        Finished,
        Error
    }
}

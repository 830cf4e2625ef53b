namespace MediaDownloader.Application
{
    /// <summary>
    /// How the application came back, and for an IPreservable which return restores it again.
    /// </summary>
    public enum RestoreType
    {
        PreviouslyExited,
        Tombstoned,
        Activated,
        OnContinue,
        Undefined
    }
}

namespace MediaDownloader.Application
{
    /// <summary>
    /// An object whose state ApplicationStateManager restores and saves.
    /// </summary>
    public interface IPreservable
    {
        /// <summary>
        /// Only objects answering true are saved by ApplicationStateManager.Save.
        /// </summary>
        bool NeedToSerialize { get; set; }

        /// <summary>
        /// Activated: restored again on every return to the application, not only at start.
        /// </summary>
        RestoreType RestoreAppliesToAction { get; }

        void AddToStateManager();

        void RemoveFromStateManager();

        void RestoreState();

        void SaveState();
    }
}

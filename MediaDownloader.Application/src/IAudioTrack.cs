namespace MediaDownloader.Application
{
    /// <summary>
    /// A playable audio item of a list: what the player needs and the flags its list item shows.
    /// </summary>
    public interface IAudioTrack
    {
        string Url { get; set; }

        string Title { get; set; }

        string Artist { get; set; }

        bool IsPlaying { get; set; }

        bool IsSelected { get; set; }

        bool IsBuffering { get; set; }

        bool IsTimelineVisible { get; set; }

        /// <summary>
        /// Position in seconds.
        /// </summary>
        uint TrackPosition { get; set; }

        void ResetAudioTrack();
    }
}

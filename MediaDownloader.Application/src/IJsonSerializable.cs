using Newtonsoft.Json;

namespace MediaDownloader.Application
{
    /// <summary>
    /// An object that writes itself as one JSON object and reads itself back from one.
    /// </summary>
    public interface IJsonSerializable
    {
        /// <summary>
        /// Reads the properties of the current object up to its end; the reader stands on the
        /// object's start.
        /// </summary>
        void ReadJson(JsonTextReader jsonTextReader);

        /// <summary>
        /// Writes this instance as one JSON object.
        /// </summary>
        void WriteJson(JsonTextWriter jsonTextWriter);
    }
}

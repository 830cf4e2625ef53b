/*
 * A playlist entry that writes itself as one JSON object and reads itself back by hand with a
 * Json.NET reader, without reflection. WriteJson always writes all three names, nulls included,
 * and ReadJson fills whichever of the three names it meets and ignores any others.
 */
using Newtonsoft.Json;

namespace MediaDownloader.Application
{
    /// <summary>
    /// One entry of the audio agent's playlist file (Data\Playlist.json), an array of these objects.
    /// </summary>
    public class AudioTrack : IJsonSerializable
    {
        public string Url { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        #region IJsonSerializable implementation

        public void ReadJson(JsonTextReader jsonTextReader)
        {
            // The reader may stand on or before this object's StartObject. The loop stops at the
            // first EndObject, so reading ends with the reader on it, and the next Read goes on to
            // whatever follows this object.
            while (jsonTextReader.Read())
            {
                if (jsonTextReader.TokenType == JsonToken.EndObject)
                {
                    break;
                }
                if (jsonTextReader.TokenType == JsonToken.PropertyName)
                {
                    switch ((string)jsonTextReader.Value)
                    {
                        case "Url":
                            // ReadAsString moves onto the value and returns it as a string, so the
                            // next Read goes to the following property. A JSON null gives null.
                            Url = jsonTextReader.ReadAsString();
                            break;
                        case "Title":
                            Title = jsonTextReader.ReadAsString();
                            break;
                        case "Artist":
                            Artist = jsonTextReader.ReadAsString();
                            break;
                    }
                }
            }
        }

        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("Url");
            jsonTextWriter.WriteValue(Url);
            jsonTextWriter.WritePropertyName("Title");
            jsonTextWriter.WriteValue(Title);
            jsonTextWriter.WritePropertyName("Artist");
            jsonTextWriter.WriteValue(Artist);
            jsonTextWriter.WriteEndObject();
        }

        #endregion
    }
}

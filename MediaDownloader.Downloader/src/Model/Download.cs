/*
 * The base of both download kinds. It holds the shared properties, each raising PropertyChanged
 * when set, and a hand-written JSON format. WriteJson writes "$type" and then the virtual
 * WriteProperties. ReadJson walks the property names and hands each value to the virtual
 * ReadProperty, which subclasses extend and fall back to. Nested MediaInfo and MediaLink values go
 * through one shared Json.NET serializer.
 */
using System;
using System.ComponentModel;
using MediaDownloader.Downloader.Types;
using Newtonsoft.Json;

namespace MediaDownloader.Downloader.Model
{
    /// <summary>
    /// What active and finished downloads share: the media, the chosen link, the provider, the
    /// size and the file in isolated storage. Written as one JSON object whose first property,
    /// "$type", names the concrete type, so a reader can create it before ReadJson.
    /// </summary>
    public abstract class Download : INotifyPropertyChanged
    {
        /// <summary>
        /// TypeNameHandling.Auto writes a "$type" only where the runtime type differs from the
        /// declared one, e.g. an AudioInfo written as MediaInfo, so reading gives the subclass
        /// back. The serializer is static and used by every download.
        /// </summary>
        protected static readonly JsonSerializer Serializer = new JsonSerializer { TypeNameHandling = TypeNameHandling.Auto };

        private MediaInfo _mediaInfo;
        private MediaLink _link;
        private long _bytesDownloadTotal;
        private string _isolatedStorageFileLocation;

        public event PropertyChangedEventHandler PropertyChanged;

        public MediaInfo MediaInfo
        {
            get { return _mediaInfo; }
            set { _mediaInfo = value; RaisePropertyChanged("MediaInfo"); }
        }

        public MediaLink Link
        {
            get { return _link; }
            set { _link = value; RaisePropertyChanged("Link"); }
        }

        public Type ProviderType { get; set; }

        public long BytesDownloadTotal
        {
            get { return _bytesDownloadTotal; }
            set { _bytesDownloadTotal = value; RaisePropertyChanged("BytesDownloadTotal"); }
        }

        public string IsolatedStorageFileLocation
        {
            get { return _isolatedStorageFileLocation; }
            set { _isolatedStorageFileLocation = value; RaisePropertyChanged("IsolatedStorageFileLocation"); }
        }

        public bool IsVideo
        {
            get { return Link != null && Link.IsVideoLink; }
        }

        /// <summary>
        /// "is" gives false for null, so a download without a link is neither audio nor video.
        /// </summary>
        public bool IsAudio
        {
            get { return Link is AudioLink; }
        }

        /// <summary>
        /// The handler is copied first so that a subscriber leaving between the check and the call
        /// cannot cause a call on null.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Json

        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("$type");
            // Only the full name is written, with no assembly.
            jsonTextWriter.WriteValue(GetType().FullName);
            WriteProperties(jsonTextWriter);
            jsonTextWriter.WriteEndObject();
        }

        /// <summary>
        /// Reads the properties up to the end of this object; the reader may stand anywhere
        /// inside it, e.g. on the "$type" value.
        /// </summary>
        public void ReadJson(JsonTextReader jsonTextReader)
        {
            // Each value is used up entirely by ReadProperty (by Deserialize or Skip), so nested
            // objects never reach this loop, and the first EndObject seen is this object's own.
            while (jsonTextReader.Read())
            {
                if (jsonTextReader.TokenType == JsonToken.EndObject)
                {
                    break;
                }
                if (jsonTextReader.TokenType == JsonToken.PropertyName)
                {
                    var name = (string)jsonTextReader.Value;
                    // This moves onto the value, which is the position every ReadProperty case
                    // expects.
                    jsonTextReader.Read();
                    ReadProperty(name, jsonTextReader);
                }
            }
        }

        protected virtual void WriteProperties(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WritePropertyName("MediaInfo");
            // Passing the declared type means Auto mode adds "$type" only for subclasses. A null
            // value is written as JSON null.
            Serializer.Serialize(jsonTextWriter, MediaInfo, typeof(MediaInfo));
            jsonTextWriter.WritePropertyName("Link");
            Serializer.Serialize(jsonTextWriter, Link, typeof(MediaLink));
            jsonTextWriter.WritePropertyName("ProviderType");
            // The provider is kept by type name only, and a missing type stays null.
            jsonTextWriter.WriteValue(ProviderType == null ? null : ProviderType.FullName);
            jsonTextWriter.WritePropertyName("BytesDownloadTotal");
            jsonTextWriter.WriteValue(BytesDownloadTotal);
            jsonTextWriter.WritePropertyName("IsolatedStorageFileLocation");
            jsonTextWriter.WriteValue(IsolatedStorageFileLocation);
        }

        /// <summary>
        /// Reads the value of one property, the reader standing on it; unknown ones are skipped.
        /// </summary>
        protected virtual void ReadProperty(string name, JsonTextReader jsonTextReader)
        {
            switch (name)
            {
                case "MediaInfo":
                    MediaInfo = Serializer.Deserialize<MediaInfo>(jsonTextReader);
                    break;
                case "Link":
                    Link = Serializer.Deserialize<MediaLink>(jsonTextReader);
                    break;
                case "ProviderType":
                    // The type is looked up only in this assembly. Assembly.GetType returns null
                    // for an unknown name instead of throwing, so such a provider reads back as
                    // null.
                    ProviderType = jsonTextReader.Value == null ? null : typeof(Download).Assembly.GetType((string)jsonTextReader.Value);
                    break;
                case "BytesDownloadTotal":
                    // Json.NET gives integers as boxed Int64, and Convert.ToInt64 turns a null
                    // value into 0.
                    BytesDownloadTotal = Convert.ToInt64(jsonTextReader.Value);
                    break;
                case "IsolatedStorageFileLocation":
                    IsolatedStorageFileLocation = (string)jsonTextReader.Value;
                    break;
                default:
                    // Skip uses up the whole value, including nested objects and arrays, so
                    // unknown properties and the "$type" value are passed over.
                    jsonTextReader.Skip();
                    break;
            }
        }

        #endregion
    }
}

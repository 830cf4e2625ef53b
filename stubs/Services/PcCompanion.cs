// Stand-in for the PC companion program: its session and operations services over SOAP/HTTP as the
// phone's WCF client (BasicHttpBinding) speaks them, operations queued by its user, received files
// written to a folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Services
{
    /// <summary>
    /// The companion program: a session per phone kept by heartbeats, and operations its user queues
    /// for a session (the list of the phone's media files, or one file by name) that the phone fetches
    /// and answers in pieces.
    /// </summary>
    public sealed class PcCompanion
    {
        public const string UsbHost = "192.168.55.100";
        public const int Port = 8733;
        private const string SessionServicePath = "/MediaDownloader/ApplicationSessionService";
        private const string OperationsServicePath = "/MediaDownloader/ApplicationOperationsService";

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace Contracts = "http://schemas.datacontract.org/2004/07/MediaDownloader.Client.Service.DataContracts";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        private readonly List<PcSession> _sessions = new List<PcSession>();

        /// <summary>The program the host's USB address reaches.</summary>
        public static readonly PcCompanion Usb = new PcCompanion(Path.Combine(Path.GetTempPath(), "MediaDownloaderPC"));

        public PcCompanion(string folder)
        {
            Folder = folder;
        }

        /// <summary>Folder the received files are written to.</summary>
        public string Folder { get; private set; }

        /// <summary>Where progress is printed.</summary>
        public Action<string> Output = Console.WriteLine;

        /// <summary>The newest session, or null.</summary>
        public PcSession Session
        {
            get { lock (_sessions) return _sessions.LastOrDefault(); }
        }

        /// <summary>Serves the program's two services to requests for the host.</summary>
        public void Register(string host)
        {
            ServicesProxy.Register(host, Handle);
        }

        internal void Print(string format, params object[] args)
        {
            Output("PC companion: " + String.Format(format, args));
        }

        private ServiceResponse Handle(ServiceRequest request)
        {
            var path = request.Url.AbsolutePath;
            if (request.Url.Port != Port || request.Method != "POST" || (path != SessionServicePath && path != OperationsServicePath))
            {
                return ServiceResponse.Text("Not found", status: 404);
            }

            string action;
            request.Headers.TryGetValue("SOAPAction", out action);
            var operation = (action ?? String.Empty).Trim('"');
            operation = operation.Substring(operation.LastIndexOf('/') + 1);
            var call = XDocument.Parse(request.BodyText).Root.Element(Soap + "Body").Elements().First();

            object result;
            lock (_sessions)
            {
                var session = _sessions.FirstOrDefault(s => s.Id.ToString() == (string)call.Element(Tempuri + "applicationSessionId"));
                switch (path + "/" + operation)
                {
                    case SessionServicePath + "/GetApplicationSessionId":
                        result = OpenSession(call.Element(Tempuri + "applicationInformation"));
                        break;
                    case SessionServicePath + "/Hearbeat":
                        result = session != null && !session.Ended;
                        break;
                    case OperationsServicePath + "/GetNextOperation":
                        result = session == null || session.Ended ? null : session.NextOperation();
                        break;
                    case OperationsServicePath + "/PostOperationProgress":
                        var progress = call.Element(Tempuri + "operationProgress");
                        result = session != null && session.Receive(
                            new Guid((string)progress.Element(Contracts + "OperationId")),
                            (long)progress.Element(Contracts + "Offset"),
                            Convert.FromBase64String((string)progress.Element(Contracts + "Data") ?? String.Empty),
                            (bool)progress.Element(Contracts + "IsCompleted"));
                        break;
                    case OperationsServicePath + "/CancelPending":
                        result = session != null && session.Cancel(new Guid((string)call.Element(Tempuri + "operationId")));
                        break;
                    default:
                        var fault = new XElement(Soap + "Fault",
                            new XElement("faultcode", "s:Client"),
                            new XElement("faultstring", "No operation for action " + action));
                        return Reply(fault, 500);
                }
            }

            var resultElement = new XElement(Tempuri + (operation + "Result"));
            var pcOperation = result as PcOperation;
            if (pcOperation != null)
            {
                resultElement.Add(new XAttribute(XNamespace.Xmlns + "a", Contracts),
                    new XElement(Contracts + "FileName", pcOperation.FileName),
                    new XElement(Contracts + "Id", pcOperation.Id),
                    new XElement(Contracts + "Type", pcOperation.FileName == null ? "GetMediaList" : "GetMediaFile"));
            }
            else if (result == null)
            {
                resultElement.Add(new XAttribute(XNamespace.Xmlns + "i", Xsi), new XAttribute(Xsi + "nil", true));
            }
            else
            {
                resultElement.Add(result is bool ? ((bool)result ? "true" : "false") : result.ToString());
            }
            return Reply(new XElement(Tempuri + (operation + "Response"), resultElement), 200);
        }

        private PcSession OpenSession(XElement information)
        {
            var deviceName = (string)information.Element(Contracts + "DeviceName");
            // One session per phone: a phone that opens a new one has left its old one.
            foreach (var old in _sessions.Where(s => s.DeviceName == deviceName))
            {
                old.Ended = true;
            }
            var session = new PcSession(this, deviceName);
            _sessions.Add(session);
            Print("{0} connected (version {1}), session {2}", deviceName, (string)information.Element(Contracts + "Version"), session.Id);
            return session;
        }

        private static ServiceResponse Reply(XElement content, int status)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", content));
            return ServiceResponse.Text(envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", status);
        }
    }

    /// <summary>A phone's session: the operations queued for it and what came back.</summary>
    public sealed class PcSession
    {
        private readonly PcCompanion _companion;
        private readonly List<PcOperation> _operations = new List<PcOperation>();

        internal PcSession(PcCompanion companion, string deviceName)
        {
            _companion = companion;
            Id = Guid.NewGuid();
            DeviceName = deviceName;
        }

        public Guid Id { get; private set; }
        public string DeviceName { get; private set; }

        /// <summary>Set by End: the next heartbeat is refused.</summary>
        public bool Ended { get; internal set; }

        public override string ToString()
        {
            return Id.ToString();
        }

        /// <summary>Ends the session; the phone learns it at its next heartbeat.</summary>
        public void End()
        {
            Ended = true;
            _companion.Print("session {0} ended", Id);
        }

        /// <summary>Asks the phone for the list of its media files.</summary>
        public PcOperation QueueList()
        {
            return Queue(null);
        }

        /// <summary>Asks the phone for one media file by name.</summary>
        public PcOperation QueueFile(string fileName)
        {
            return Queue(fileName);
        }

        private PcOperation Queue(string fileName)
        {
            var operation = new PcOperation(fileName, fileName == null ? null : Path.Combine(_companion.Folder, Path.GetFileName(fileName)));
            lock (_operations)
            {
                _operations.Add(operation);
            }
            return operation;
        }

        internal PcOperation NextOperation()
        {
            lock (_operations)
            {
                var operation = _operations.FirstOrDefault(o => o.State == PcOperationState.Queued);
                if (operation != null)
                {
                    operation.State = PcOperationState.Running;
                    _companion.Print("asks for {0}", operation.FileName ?? "the list of media files");
                }
                return operation;
            }
        }

        internal bool Receive(Guid operationId, long offset, byte[] data, bool isCompleted)
        {
            var operation = Find(operationId);
            if (operation == null || operation.State != PcOperationState.Running)
            {
                return false;
            }
            if (operation.Path == null)
            {
                operation.Received.Position = offset;
                operation.Received.Write(data, 0, data.Length);
            }
            else
            {
                Directory.CreateDirectory(_companion.Folder);
                using (var file = new FileStream(operation.Path, offset == 0 ? FileMode.Create : FileMode.Open, FileAccess.Write))
                {
                    file.Position = offset;
                    file.Write(data, 0, data.Length);
                }
            }
            _companion.Print("{0}: {1} bytes received", operation.FileName ?? "list", offset + data.Length);
            if (isCompleted)
            {
                operation.State = PcOperationState.Done;
                _companion.Print("{0}: done{1}", operation.FileName ?? "list",
                    operation.Path == null ? ": " + String.Join(", ", operation.Names) : " (" + operation.Path + ")");
            }
            return true;
        }

        internal bool Cancel(Guid operationId)
        {
            var operation = Find(operationId);
            if (operation == null || operation.State != PcOperationState.Running)
            {
                return false;
            }
            operation.State = PcOperationState.Cancelled;
            _companion.Print("{0}: cancelled by the phone", operation.FileName);
            return true;
        }

        private PcOperation Find(Guid operationId)
        {
            lock (_operations)
            {
                return _operations.FirstOrDefault(o => o.Id == operationId);
            }
        }
    }

    public enum PcOperationState
    {
        Queued,
        Running,
        Done,
        Cancelled
    }

    /// <summary>One request to the phone and its answer.</summary>
    public sealed class PcOperation
    {
        internal PcOperation(string fileName, string path)
        {
            Id = Guid.NewGuid();
            FileName = fileName;
            Path = path;
            Received = new MemoryStream();
        }

        public Guid Id { get; private set; }

        /// <summary>The file asked for; null for the list.</summary>
        public string FileName { get; private set; }

        /// <summary>Where the received file is written; null for the list.</summary>
        public string Path { get; private set; }

        public PcOperationState State { get; internal set; }

        internal MemoryStream Received { get; private set; }

        /// <summary>The names the phone listed.</summary>
        public string[] Names
        {
            get { return Encoding.UTF8.GetString(Received.ToArray()).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries); }
        }
    }
}

namespace MediaDownloader.Client.ApplicationOperationsService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ApplicationOperationsServiceClient : System.ServiceModel.ClientBase<IApplicationOperationsService>, IApplicationOperationsService {
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate onBeginGetNextOperationDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate onEndGetNextOperationDelegate;
        
        private System.Threading.SendOrPostCallback onGetNextOperationCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate onBeginPostOperationProgressDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate onEndPostOperationProgressDelegate;
        
        private System.Threading.SendOrPostCallback onPostOperationProgressCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate onBeginCancelPendingDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate onEndCancelPendingDelegate;
        
        private System.Threading.SendOrPostCallback onCancelPendingCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        /// <remarks/>
        public event System.EventHandler<GetNextOperationCompletedEventArgs> GetNextOperationCompleted;
        
        /// <remarks/>
        public event System.EventHandler<PostOperationProgressCompletedEventArgs> PostOperationProgressCompleted;
        
        /// <remarks/>
        public event System.EventHandler<CancelPendingCompletedEventArgs> CancelPendingCompleted;
        
        /// <remarks/>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        /// <remarks/>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        /// <remarks/>
        public ApplicationOperationsServiceClient() {
        }
        
#if SILVERLIGHT
        /// <remarks/>
        public ApplicationOperationsServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public ApplicationOperationsServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public ApplicationOperationsServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
#endif
        
        /// <remarks/>
        public ApplicationOperationsServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an" +
                            " HttpCookieContainerBindingElement.");
                }
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IApplicationOperationsService.BeginGetNextOperation(System.Guid applicationSessionId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetNextOperation(applicationSessionId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Operation IApplicationOperationsService.EndGetNextOperation(System.IAsyncResult result) {
            return base.Channel.EndGetNextOperation(result);
        }
        
        private System.IAsyncResult OnBeginGetNextOperation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid applicationSessionId = ((System.Guid)(inValues[0]));
            return ((IApplicationOperationsService)(this)).BeginGetNextOperation(applicationSessionId, callback, asyncState);
        }
        
        private object[] OnEndGetNextOperation(System.IAsyncResult result) {
            Operation retVal = ((IApplicationOperationsService)(this)).EndGetNextOperation(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetNextOperationCompleted(object state) {
            if ((this.GetNextOperationCompleted != null)) {
                System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetNextOperationCompleted(this, new GetNextOperationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetNextOperationAsync(System.Guid applicationSessionId) {
            this.GetNextOperationAsync(applicationSessionId, null);
        }
        
        /// <remarks/>
        public void GetNextOperationAsync(System.Guid applicationSessionId, object userState) {
            if ((this.onBeginGetNextOperationDelegate == null)) {
                this.onBeginGetNextOperationDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate(this.OnBeginGetNextOperation);
            }
            if ((this.onEndGetNextOperationDelegate == null)) {
                this.onEndGetNextOperationDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate(this.OnEndGetNextOperation);
            }
            if ((this.onGetNextOperationCompletedDelegate == null)) {
                this.onGetNextOperationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetNextOperationCompleted);
            }
            base.InvokeAsync(this.onBeginGetNextOperationDelegate, new object[] {
                        applicationSessionId}, this.onEndGetNextOperationDelegate, this.onGetNextOperationCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IApplicationOperationsService.BeginPostOperationProgress(System.Guid applicationSessionId, OperationProgress operationProgress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginPostOperationProgress(applicationSessionId, operationProgress, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool IApplicationOperationsService.EndPostOperationProgress(System.IAsyncResult result) {
            return base.Channel.EndPostOperationProgress(result);
        }
        
        private System.IAsyncResult OnBeginPostOperationProgress(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid applicationSessionId = ((System.Guid)(inValues[0]));
            OperationProgress operationProgress = ((OperationProgress)(inValues[1]));
            return ((IApplicationOperationsService)(this)).BeginPostOperationProgress(applicationSessionId, operationProgress, callback, asyncState);
        }
        
        private object[] OnEndPostOperationProgress(System.IAsyncResult result) {
            bool retVal = ((IApplicationOperationsService)(this)).EndPostOperationProgress(result);
            return new object[] {
                    retVal};
        }
        
        private void OnPostOperationProgressCompleted(object state) {
            if ((this.PostOperationProgressCompleted != null)) {
                System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs)(state));
                this.PostOperationProgressCompleted(this, new PostOperationProgressCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void PostOperationProgressAsync(System.Guid applicationSessionId, OperationProgress operationProgress) {
            this.PostOperationProgressAsync(applicationSessionId, operationProgress, null);
        }
        
        /// <remarks/>
        public void PostOperationProgressAsync(System.Guid applicationSessionId, OperationProgress operationProgress, object userState) {
            if ((this.onBeginPostOperationProgressDelegate == null)) {
                this.onBeginPostOperationProgressDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate(this.OnBeginPostOperationProgress);
            }
            if ((this.onEndPostOperationProgressDelegate == null)) {
                this.onEndPostOperationProgressDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate(this.OnEndPostOperationProgress);
            }
            if ((this.onPostOperationProgressCompletedDelegate == null)) {
                this.onPostOperationProgressCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPostOperationProgressCompleted);
            }
            base.InvokeAsync(this.onBeginPostOperationProgressDelegate, new object[] {
                        applicationSessionId,
                        operationProgress}, this.onEndPostOperationProgressDelegate, this.onPostOperationProgressCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IApplicationOperationsService.BeginCancelPending(System.Guid applicationSessionId, System.Guid operationId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCancelPending(applicationSessionId, operationId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool IApplicationOperationsService.EndCancelPending(System.IAsyncResult result) {
            return base.Channel.EndCancelPending(result);
        }
        
        private System.IAsyncResult OnBeginCancelPending(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid applicationSessionId = ((System.Guid)(inValues[0]));
            System.Guid operationId = ((System.Guid)(inValues[1]));
            return ((IApplicationOperationsService)(this)).BeginCancelPending(applicationSessionId, operationId, callback, asyncState);
        }
        
        private object[] OnEndCancelPending(System.IAsyncResult result) {
            bool retVal = ((IApplicationOperationsService)(this)).EndCancelPending(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCancelPendingCompleted(object state) {
            if ((this.CancelPendingCompleted != null)) {
                System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs)(state));
                this.CancelPendingCompleted(this, new CancelPendingCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CancelPendingAsync(System.Guid applicationSessionId, System.Guid operationId) {
            this.CancelPendingAsync(applicationSessionId, operationId, null);
        }
        
        /// <remarks/>
        public void CancelPendingAsync(System.Guid applicationSessionId, System.Guid operationId, object userState) {
            if ((this.onBeginCancelPendingDelegate == null)) {
                this.onBeginCancelPendingDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate(this.OnBeginCancelPending);
            }
            if ((this.onEndCancelPendingDelegate == null)) {
                this.onEndCancelPendingDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate(this.OnEndCancelPending);
            }
            if ((this.onCancelPendingCompletedDelegate == null)) {
                this.onCancelPendingCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCancelPendingCompleted);
            }
            base.InvokeAsync(this.onBeginCancelPendingDelegate, new object[] {
                        applicationSessionId,
                        operationId}, this.onEndCancelPendingDelegate, this.onCancelPendingCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        /// <remarks/>
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IApplicationOperationsService>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        /// <remarks/>
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<IApplicationOperationsService>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override IApplicationOperationsService CreateChannel() {
            return new ApplicationOperationsServiceClientChannel(this);
        }
        
        private class ApplicationOperationsServiceClientChannel : System.ServiceModel.ClientBase<IApplicationOperationsService>.ChannelBase<IApplicationOperationsService>, IApplicationOperationsService {
            
            public ApplicationOperationsServiceClientChannel(System.ServiceModel.ClientBase<IApplicationOperationsService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetNextOperation(System.Guid applicationSessionId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = applicationSessionId;
                System.IAsyncResult _result = base.BeginInvoke("GetNextOperation", _args, callback, asyncState);
                return _result;
            }
            
            public Operation EndGetNextOperation(System.IAsyncResult result) {
                object[] _args = new object[0];
                Operation _result = ((Operation)(base.EndInvoke("GetNextOperation", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginPostOperationProgress(System.Guid applicationSessionId, OperationProgress operationProgress, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = applicationSessionId;
                _args[1] = operationProgress;
                System.IAsyncResult _result = base.BeginInvoke("PostOperationProgress", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndPostOperationProgress(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("PostOperationProgress", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCancelPending(System.Guid applicationSessionId, System.Guid operationId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = applicationSessionId;
                _args[1] = operationId;
                System.IAsyncResult _result = base.BeginInvoke("CancelPending", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndCancelPending(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("CancelPending", _args, result)));
                return _result;
            }
        }
    }
}

namespace MediaDownloader.Client.ApplicationSessionService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApplicationInformation", Namespace="http://schemas.datacontract.org/2004/07/MediaDownloader.Client.Service.DataCon" +
        "tracts")]
    public partial class ApplicationInformation : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string DeviceNameField;
        
        private string VersionField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceName {
            get {
                return this.DeviceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.DeviceNameField, value) != true)) {
                    this.DeviceNameField = value;
                    this.RaisePropertyChanged("DeviceName");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                if ((object.ReferenceEquals(this.VersionField, value) != true)) {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace MediaDownloader.Client.ApplicationSessionService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GetApplicationSessionIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <remarks/>
        public GetApplicationSessionIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Guid Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Guid)(this.results[0]));
            }
        }
    }
}

namespace MediaDownloader.Client.ApplicationSessionService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class HearbeatCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <remarks/>
        public HearbeatCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
}

namespace MediaDownloader.Client.ApplicationOperationsService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Operation", Namespace="http://schemas.datacontract.org/2004/07/MediaDownloader.Client.Service.DataCon" +
        "tracts")]
    public partial class Operation : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string FileNameField;
        
        private System.Guid IdField;
        
        private OperationType TypeField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                if ((object.ReferenceEquals(this.FileNameField, value) != true)) {
                    this.FileNameField = value;
                    this.RaisePropertyChanged("FileName");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OperationType Type {
            get {
                return this.TypeField;
            }
            set {
                if ((this.TypeField.Equals(value) != true)) {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="OperationType", Namespace="http://schemas.datacontract.org/2004/07/MediaDownloader.Client.Service.DataCon" +
        "tracts")]
    public enum OperationType : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetMediaList = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetMediaFile = 1,
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="OperationProgress", Namespace="http://schemas.datacontract.org/2004/07/MediaDownloader.Client.Service.DataCon" +
        "tracts")]
    public partial class OperationProgress : object, System.ComponentModel.INotifyPropertyChanged {
        
        private byte[] DataField;
        
        private bool IsCompletedField;
        
        private long OffsetField;
        
        private System.Guid OperationIdField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Data {
            get {
                return this.DataField;
            }
            set {
                if ((object.ReferenceEquals(this.DataField, value) != true)) {
                    this.DataField = value;
                    this.RaisePropertyChanged("Data");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsCompleted {
            get {
                return this.IsCompletedField;
            }
            set {
                if ((this.IsCompletedField.Equals(value) != true)) {
                    this.IsCompletedField = value;
                    this.RaisePropertyChanged("IsCompleted");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Offset {
            get {
                return this.OffsetField;
            }
            set {
                if ((this.OffsetField.Equals(value) != true)) {
                    this.OffsetField = value;
                    this.RaisePropertyChanged("Offset");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid OperationId {
            get {
                return this.OperationIdField;
            }
            set {
                if ((this.OperationIdField.Equals(value) != true)) {
                    this.OperationIdField = value;
                    this.RaisePropertyChanged("OperationId");
                }
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ApplicationOperationsService.IApplicationOperationsService")]
    public interface IApplicationOperationsService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IApplicationOperationsService/GetNextOperation", ReplyAction="http://tempuri.org/IApplicationOperationsService/GetNextOperationResponse")]
        System.IAsyncResult BeginGetNextOperation(System.Guid applicationSessionId, System.AsyncCallback callback, object asyncState);
        
        Operation EndGetNextOperation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IApplicationOperationsService/PostOperationProgress", ReplyAction="http://tempuri.org/IApplicationOperationsService/PostOperationProgressResponse")]
        System.IAsyncResult BeginPostOperationProgress(System.Guid applicationSessionId, OperationProgress operationProgress, System.AsyncCallback callback, object asyncState);
        
        bool EndPostOperationProgress(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IApplicationOperationsService/CancelPending", ReplyAction="http://tempuri.org/IApplicationOperationsService/CancelPendingResponse")]
        System.IAsyncResult BeginCancelPending(System.Guid applicationSessionId, System.Guid operationId, System.AsyncCallback callback, object asyncState);
        
        bool EndCancelPending(System.IAsyncResult result);
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GetNextOperationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <remarks/>
        public GetNextOperationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public Operation Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Operation)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class PostOperationProgressCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <remarks/>
        public PostOperationProgressCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CancelPendingCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <remarks/>
        public CancelPendingCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
}

namespace MediaDownloader.Client.ApplicationSessionService {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ApplicationSessionService.IApplicationSessionService")]
    public interface IApplicationSessionService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IApplicationSessionService/GetApplicationSessionId", ReplyAction="http://tempuri.org/IApplicationSessionService/GetApplicationSessionIdResponse")]
        System.IAsyncResult BeginGetApplicationSessionId(ApplicationInformation applicationInformation, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndGetApplicationSessionId(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IApplicationSessionService/Hearbeat", ReplyAction="http://tempuri.org/IApplicationSessionService/HearbeatResponse")]
        System.IAsyncResult BeginHearbeat(System.Guid applicationSessionId, System.AsyncCallback callback, object asyncState);
        
        bool EndHearbeat(System.IAsyncResult result);
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ApplicationSessionServiceClient : System.ServiceModel.ClientBase<IApplicationSessionService>, IApplicationSessionService {
        
        private System.ServiceModel.ClientBase<IApplicationSessionService>.BeginOperationDelegate onBeginGetApplicationSessionIdDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationSessionService>.EndOperationDelegate onEndGetApplicationSessionIdDelegate;
        
        private System.Threading.SendOrPostCallback onGetApplicationSessionIdCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationSessionService>.BeginOperationDelegate onBeginHearbeatDelegate;
        
        private System.ServiceModel.ClientBase<IApplicationSessionService>.EndOperationDelegate onEndHearbeatDelegate;
        
        private System.Threading.SendOrPostCallback onHearbeatCompletedDelegate;
        
        /// <remarks/>
        public event System.EventHandler<GetApplicationSessionIdCompletedEventArgs> GetApplicationSessionIdCompleted;
        
        /// <remarks/>
        public event System.EventHandler<HearbeatCompletedEventArgs> HearbeatCompleted;
        
        /// <remarks/>
        public ApplicationSessionServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IApplicationSessionService.BeginGetApplicationSessionId(ApplicationInformation applicationInformation, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetApplicationSessionId(applicationInformation, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Guid IApplicationSessionService.EndGetApplicationSessionId(System.IAsyncResult result) {
            return base.Channel.EndGetApplicationSessionId(result);
        }
        
        private System.IAsyncResult OnBeginGetApplicationSessionId(object[] inValues, System.AsyncCallback callback, object asyncState) {
            ApplicationInformation applicationInformation = ((ApplicationInformation)(inValues[0]));
            return ((IApplicationSessionService)(this)).BeginGetApplicationSessionId(applicationInformation, callback, asyncState);
        }
        
        private object[] OnEndGetApplicationSessionId(System.IAsyncResult result) {
            System.Guid retVal = ((IApplicationSessionService)(this)).EndGetApplicationSessionId(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetApplicationSessionIdCompleted(object state) {
            if ((this.GetApplicationSessionIdCompleted != null)) {
                System.ServiceModel.ClientBase<IApplicationSessionService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IApplicationSessionService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetApplicationSessionIdCompleted(this, new GetApplicationSessionIdCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetApplicationSessionIdAsync(ApplicationInformation applicationInformation) {
            this.GetApplicationSessionIdAsync(applicationInformation, null);
        }
        
        /// <remarks/>
        public void GetApplicationSessionIdAsync(ApplicationInformation applicationInformation, object userState) {
            if ((this.onBeginGetApplicationSessionIdDelegate == null)) {
                this.onBeginGetApplicationSessionIdDelegate = new System.ServiceModel.ClientBase<IApplicationSessionService>.BeginOperationDelegate(this.OnBeginGetApplicationSessionId);
            }
            if ((this.onEndGetApplicationSessionIdDelegate == null)) {
                this.onEndGetApplicationSessionIdDelegate = new System.ServiceModel.ClientBase<IApplicationSessionService>.EndOperationDelegate(this.OnEndGetApplicationSessionId);
            }
            if ((this.onGetApplicationSessionIdCompletedDelegate == null)) {
                this.onGetApplicationSessionIdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetApplicationSessionIdCompleted);
            }
            base.InvokeAsync(this.onBeginGetApplicationSessionIdDelegate, new object[] {
                        applicationInformation}, this.onEndGetApplicationSessionIdDelegate, this.onGetApplicationSessionIdCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IApplicationSessionService.BeginHearbeat(System.Guid applicationSessionId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginHearbeat(applicationSessionId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool IApplicationSessionService.EndHearbeat(System.IAsyncResult result) {
            return base.Channel.EndHearbeat(result);
        }
        
        private System.IAsyncResult OnBeginHearbeat(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid applicationSessionId = ((System.Guid)(inValues[0]));
            return ((IApplicationSessionService)(this)).BeginHearbeat(applicationSessionId, callback, asyncState);
        }
        
        private object[] OnEndHearbeat(System.IAsyncResult result) {
            bool retVal = ((IApplicationSessionService)(this)).EndHearbeat(result);
            return new object[] {
                    retVal};
        }
        
        private void OnHearbeatCompleted(object state) {
            if ((this.HearbeatCompleted != null)) {
                System.ServiceModel.ClientBase<IApplicationSessionService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IApplicationSessionService>.InvokeAsyncCompletedEventArgs)(state));
                this.HearbeatCompleted(this, new HearbeatCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void HearbeatAsync(System.Guid applicationSessionId) {
            this.HearbeatAsync(applicationSessionId, null);
        }
        
        /// <remarks/>
        public void HearbeatAsync(System.Guid applicationSessionId, object userState) {
            if ((this.onBeginHearbeatDelegate == null)) {
                this.onBeginHearbeatDelegate = new System.ServiceModel.ClientBase<IApplicationSessionService>.BeginOperationDelegate(this.OnBeginHearbeat);
            }
            if ((this.onEndHearbeatDelegate == null)) {
                this.onEndHearbeatDelegate = new System.ServiceModel.ClientBase<IApplicationSessionService>.EndOperationDelegate(this.OnEndHearbeat);
            }
            if ((this.onHearbeatCompletedDelegate == null)) {
                this.onHearbeatCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnHearbeatCompleted);
            }
            base.InvokeAsync(this.onBeginHearbeatDelegate, new object[] {
                        applicationSessionId}, this.onEndHearbeatDelegate, this.onHearbeatCompletedDelegate, userState);
        }
        
        protected override IApplicationSessionService CreateChannel() {
            return new ApplicationSessionServiceClientChannel(this);
        }
        
        private class ApplicationSessionServiceClientChannel : System.ServiceModel.ClientBase<IApplicationSessionService>.ChannelBase<IApplicationSessionService>, IApplicationSessionService {
            
            public ApplicationSessionServiceClientChannel(System.ServiceModel.ClientBase<IApplicationSessionService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetApplicationSessionId(ApplicationInformation applicationInformation, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = applicationInformation;
                System.IAsyncResult _result = base.BeginInvoke("GetApplicationSessionId", _args, callback, asyncState);
                return _result;
            }
            
            public System.Guid EndGetApplicationSessionId(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Guid _result = ((System.Guid)(base.EndInvoke("GetApplicationSessionId", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginHearbeat(System.Guid applicationSessionId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = applicationSessionId;
                System.IAsyncResult _result = base.BeginInvoke("Hearbeat", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndHearbeat(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("Hearbeat", _args, result)));
                return _result;
            }
        }
    }
}

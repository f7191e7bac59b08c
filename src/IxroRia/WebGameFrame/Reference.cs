/*
 * Wraps a SOAP web service as blocking and callback-style method calls, and defines the data
 * shapes it exchanges. Each WGF operation packs its arguments into an object array and hands it to
 * the SoapHttpClientProtocol base. The base serializes them as literal, wrapped XML, posts it to
 * Url and deserializes the reply, and the method then casts the first returned value. The four
 * data classes hold no logic; XmlSerializer reads and writes their public properties. The proxy
 * keeps no state between calls except Url and base-class settings, so the caller must keep any
 * identifier a call returns and pass it into later calls.
 */
namespace IxroRia.WebGameFrame {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Stepping into these calls in a debugger goes past the proxy code rather than into it. The
    /// binding namespace on the next line is also used by every operation below to qualify its
    /// action, request and response elements. Changing it in one place and not the others would no
    /// longer match the XML the service reads and writes.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code"), System.Web.Services.WebServiceBindingAttribute(Name="WGFSoap", Namespace="http://ZenneBex.com/WGF/")]
    public class WGF : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Only sets the endpoint. Callers may assign Url again before a call to point this
        /// instance at another server, and every later call on the instance uses the new value.
        /// Timeout, Credentials and Proxy keep the base-class defaults unless the caller sets them.
        /// </summary>
        public WGF() {
            this.Url = "http://design.example/wgf.asmx";
        }
        
        /// <summary>
        /// The action string names the operation in the SOAPAction header. Literal with Wrapped
        /// sends the arguments as child elements, in parameter order, inside one element named
        /// after the operation, with no SOAP type encoding. The Begin/End pair below has no
        /// attribute of its own: BeginInvoke finds this method by the name string and uses its
        /// attribute.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFGetUpdateInfo", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WGFUpdateInfo WGFGetUpdateInfo(string GameGUID, string Architecture, string Action, string PlatformGUID, int MajorVer, int MinorVer, int BldNumber) {
            // The array order must match this method's parameter order, because the base class
            // pairs values with parameters by position; swapping two strings would send each under
            // the other's element name. For example, 1, 2, 30 go out as MajorVer, MinorVer and
            // BldNumber, and nothing here joins or checks them. A SOAP fault surfaces as a
            // SoapException and a network failure as a WebException, both thrown from Invoke.
            object[] results = this.Invoke("WGFGetUpdateInfo", new object[] {
                        GameGUID,
                        Architecture,
                        Action,
                        PlatformGUID,
                        MajorVer,
                        MinorVer,
                        BldNumber});
            // Index 0 of results holds the deserialized return value. If it is null, this cast
            // passes null on without throwing, so callers should check before reading IsAvailable
            // or Url.
            return ((WGFUpdateInfo)(results[0]));
        }
        
        /// <summary>
        /// Starts the same request without blocking and returns at once. The callback runs when the
        /// reply arrives, possibly on another thread, and asyncState comes back through
        /// IAsyncResult.AsyncState. The argument array must keep the same order as in the blocking
        /// form.
        /// </summary>
        public System.IAsyncResult BeginWGFGetUpdateInfo(string GameGUID, string Architecture, string Action, string PlatformGUID, int MajorVer, int MinorVer, int BldNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFGetUpdateInfo", new object[] {
                        GameGUID,
                        Architecture,
                        Action,
                        PlatformGUID,
                        MajorVer,
                        MinorVer,
                        BldNumber}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from the matching BeginWGFGetUpdateInfo. It blocks until
        /// the reply is in if the call has not finished. Any fault or network error from the
        /// request is rethrown here, so the try/catch belongs around this call rather than around
        /// Begin.
        /// </summary>
        public WGFUpdateInfo EndWGFGetUpdateInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WGFUpdateInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFAssociatePlayer", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool WGFAssociatePlayer(string DeviceGUID, string UID, string PWD) {
            object[] results = this.Invoke("WGFAssociatePlayer", new object[] {
                        DeviceGUID,
                        UID,
                        PWD});
            // Unboxing to bool throws NullReferenceException if results[0] is null, unlike the
            // string and array operations, where a null result simply passes through. A false
            // result is returned as is, with no way to tell it apart here from any other false.
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginWGFAssociatePlayer(string DeviceGUID, string UID, string PWD, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFAssociatePlayer", new object[] {
                        DeviceGUID,
                        UID,
                        PWD}, callback, asyncState);
        }
        
        /// <summary>
        /// The same unboxing rule applies: a null result throws here instead of returning false.
        /// </summary>
        public bool EndWGFAssociatePlayer(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFRegisterPlayer", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WGFRegisterPlayer(string sPlatformGUID, string sGameGUID, string sPlayerGUID, string MyIP) {
            // MyIP is whatever string the caller passes; the proxy neither looks up nor checks an
            // address. The four values are sent in the order shown, platform first.
            object[] results = this.Invoke("WGFRegisterPlayer", new object[] {
                        sPlatformGUID,
                        sGameGUID,
                        sPlayerGUID,
                        MyIP});
            // The string result is handed back unchanged and may be null. Nothing here parses it,
            // and the proxy keeps no copy.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginWGFRegisterPlayer(string sPlatformGUID, string sGameGUID, string sPlayerGUID, string MyIP, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFRegisterPlayer", new object[] {
                        sPlatformGUID,
                        sGameGUID,
                        sPlayerGUID,
                        MyIP}, callback, asyncState);
        }
        
        public string EndWGFRegisterPlayer(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFSignIn", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WGFSignIn(string sPlatformGUID, string sGameGUID, string sPlayerGUID, string sDevGUID, string MyIP, WGFPresenceStates State) {
            // Six values go out in this exact order: the platform, game, player and device
            // strings, then the address and State. The proxy adds nothing of its own to the
            // request.
            object[] results = this.Invoke("WGFSignIn", new object[] {
                        sPlatformGUID,
                        sGameGUID,
                        sPlayerGUID,
                        sDevGUID,
                        MyIP,
                        State});
            // The returned string is passed back as is. The caller must store it if later calls
            // need it, since this instance keeps nothing between calls.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginWGFSignIn(string sPlatformGUID, string sGameGUID, string sPlayerGUID, string sDevGUID, string MyIP, WGFPresenceStates State, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFSignIn", new object[] {
                        sPlatformGUID,
                        sGameGUID,
                        sPlayerGUID,
                        sDevGUID,
                        MyIP,
                        State}, callback, asyncState);
        }
        
        public string EndWGFSignIn(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFUpdatePresence", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool WGFUpdatePresence(string sSessionGUID, string MyIP, WGFPresenceStates State) {
            // The proxy does not check that sSessionGUID came from an earlier call. A stale or
            // wrong value reaches the caller only through the bool result or an exception.
            object[] results = this.Invoke("WGFUpdatePresence", new object[] {
                        sSessionGUID,
                        MyIP,
                        State});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginWGFUpdatePresence(string sSessionGUID, string MyIP, WGFPresenceStates State, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFUpdatePresence", new object[] {
                        sSessionGUID,
                        MyIP,
                        State}, callback, asyncState);
        }
        
        public bool EndWGFUpdatePresence(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFPostScore", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool WGFPostScore(string sGameGUID, string sMyGUID, string sSessionGUID, long Score, string Xtra1, string Xtra2, string Xtra3, string Xtra4, string Xtra5) {
            // Score is a long, so the full 64-bit range reaches the wire: 5000000000 is sent
            // unchanged, where an int would have overflowed. Xtra1 to Xtra5 take array indexes 4
            // to 8, after Score, and this method neither checks nor limits them.
            object[] results = this.Invoke("WGFPostScore", new object[] {
                        sGameGUID,
                        sMyGUID,
                        sSessionGUID,
                        Score,
                        Xtra1,
                        Xtra2,
                        Xtra3,
                        Xtra4,
                        Xtra5});
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Eleven parameters: the nine sent values in the same order as the blocking call, then
        /// callback and asyncState, which stay on the client and are never sent.
        /// </summary>
        public System.IAsyncResult BeginWGFPostScore(string sGameGUID, string sMyGUID, string sSessionGUID, long Score, string Xtra1, string Xtra2, string Xtra3, string Xtra4, string Xtra5, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFPostScore", new object[] {
                        sGameGUID,
                        sMyGUID,
                        sSessionGUID,
                        Score,
                        Xtra1,
                        Xtra2,
                        Xtra3,
                        Xtra4,
                        Xtra5}, callback, asyncState);
        }
        
        public bool EndWGFPostScore(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFGetTopScores", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WGFScoresOnlineRecord[] WGFGetTopScores(string sGameGUID, string sPlatGUID) {
            // Only the two strings are sent. How many records come back, and in what order, is set
            // by the reply and not by this proxy.
            object[] results = this.Invoke("WGFGetTopScores", new object[] {
                        sGameGUID,
                        sPlatGUID});
            // If results[0] is null, casting it to an array type yields null without an exception.
            // A caller looping over the result must therefore handle null as well as an empty
            // array.
            return ((WGFScoresOnlineRecord[])(results[0]));
        }
        
        public System.IAsyncResult BeginWGFGetTopScores(string sGameGUID, string sPlatGUID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFGetTopScores", new object[] {
                        sGameGUID,
                        sPlatGUID}, callback, asyncState);
        }
        
        public WGFScoresOnlineRecord[] EndWGFGetTopScores(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WGFScoresOnlineRecord[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFCreateMPSession", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WGFCreateMPSession(WGFMultiPlayerState NewState) {
            // The whole WGFMultiPlayerState goes out as one element, with each public property as
            // a child element. String properties left null are omitted from the XML by
            // XmlSerializer.
            object[] results = this.Invoke("WGFCreateMPSession", new object[] {
                        NewState});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginWGFCreateMPSession(WGFMultiPlayerState NewState, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFCreateMPSession", new object[] {
                        NewState}, callback, asyncState);
        }
        
        public string EndWGFCreateMPSession(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFGetMPSessionState", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WGFGetMPSessionState(string SessionID, bool WaitForUpdate) {
            // The blocking form holds the calling thread until the reply arrives or the base-class
            // Timeout elapses, which throws a WebException. Whatever WaitForUpdate asks of the
            // service, the Begin form below keeps a UI thread responsive while the reply is
            // pending.
            object[] results = this.Invoke("WGFGetMPSessionState", new object[] {
                        SessionID,
                        WaitForUpdate});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginWGFGetMPSessionState(string SessionID, bool WaitForUpdate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFGetMPSessionState", new object[] {
                        SessionID,
                        WaitForUpdate}, callback, asyncState);
        }
        
        public string EndWGFGetMPSessionState(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFUpdateMPSessionState", RequestNamespace="http://ZenneBex.com/WGF/", ResponseNamespace="http://ZenneBex.com/WGF/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WGFUpdateMPSessionState(WGFMultiPlayerState NewState) {
            // The full state object is sent each time, not only the fields that changed. Value
            // properties such as Modus and PlayerCount always go out, 0 included, so the XML
            // cannot tell 0 apart from unset.
            object[] results = this.Invoke("WGFUpdateMPSessionState", new object[] {
                        NewState});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginWGFUpdateMPSessionState(WGFMultiPlayerState NewState, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WGFUpdateMPSessionState", new object[] {
                        NewState}, callback, asyncState);
        }
        
        public string EndWGFUpdateMPSessionState(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFMPRegisterSession", RequestNamespace = "http://ZenneBex.com/WGF/", ResponseNamespace = "http://ZenneBex.com/WGF/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WGFMPRegisterSession(WGFSession mySession)
        {
            // HostIPs goes out as a list of string elements, one per entry, in array order.
            // HostPort and PlayerCnt are sent even when they are 0.
            object[] results = this.Invoke("WGFMPRegisterSession", new object[] {
                        mySession});
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginWGFMPRegisterSession(WGFSession mySession, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("WGFMPRegisterSession", new object[] {
                        mySession}, callback, asyncState);
        }

        public string EndWGFMPRegisterSession(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFMPUpdateSession", RequestNamespace = "http://ZenneBex.com/WGF/", ResponseNamespace = "http://ZenneBex.com/WGF/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WGFMPUpdateSession(string SessionID, int PlayerCnt, bool IsRunning)
        {
            // The session is identified here by a string, while WGFSession.SessionID is a Guid. A
            // caller holding a WGFSession must turn SessionID into text itself; the proxy does no
            // conversion. PlayerCnt and IsRunning follow in that order.
            object[] results = this.Invoke("WGFMPUpdateSession", new object[] {
                        SessionID,
                        PlayerCnt,
                        IsRunning});
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginWGFMPUpdateSession(string SessionID, int PlayerCnt, bool IsRunning, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("WGFMPUpdateSession", new object[] {
                        SessionID,
                        PlayerCnt,
                        IsRunning}, callback, asyncState);
        }

        public string EndWGFMPUpdateSession(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFMPUnRegisterSession", RequestNamespace = "http://ZenneBex.com/WGF/", ResponseNamespace = "http://ZenneBex.com/WGF/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WGFMPUnRegisterSession(string SessionID)
        {
            // Sends only the session string. The string reply is passed on unchanged and is not
            // interpreted here.
            object[] results = this.Invoke("WGFMPUnRegisterSession", new object[] {
                        SessionID});
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginWGFMPUnRegisterSession(string SessionID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("WGFMPUnRegisterSession", new object[] {
                        SessionID}, callback, asyncState);
        }

        public string EndWGFMPUnRegisterSession(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ZenneBex.com/WGF/WGFMPEnumSession", RequestNamespace = "http://ZenneBex.com/WGF/", ResponseNamespace = "http://ZenneBex.com/WGF/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WGFSession[] WGFMPEnumSession(string GameID, string PlatformID, int max)
        {
            // max is sent as an int after the two identifiers, for example { gameId, platformId,
            // 10 } to ask for up to ten. The proxy does not check the returned array's length
            // against max.
            object[] results = this.Invoke("WGFMPEnumSession", new object[] {
                        GameID,
                        PlatformID,
                        max});
            // As with the score list, a null results[0] comes back as null rather than an empty
            // array.
            return ((WGFSession[])(results[0]));
        }

        public System.IAsyncResult BeginWGFMPEnumSession(string GameID, string PlatformID, int max, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("WGFMPEnumSession", new object[] {
                        GameID,
                        PlatformID,
                        max}, callback, asyncState);
        }

        public WGFSession[] EndWGFMPEnumSession(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((WGFSession[])(results[0]));
        }
    }
    
    /// <summary>
    /// XmlSerializer fills this from the reply by matching element names to public property names.
    /// Renaming a property, even newVersion to NewVersion, stops that value from being read and
    /// leaves it null. The private fields are storage only and are never serialized. XmlSerializer
    /// creates instances through the implicit parameterless constructor.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ZenneBex.com/WGF/")]
    public class WGFUpdateInfo {
        
        private string urlField;
        
        /// <summary>
        /// A bool starts as false, so a reply without this element leaves IsAvailable false.
        /// </summary>
        private bool isAvailableField;
        
        private string newVersionField;
        
        /// <summary>
        /// Held as text; nothing here parses it into a date.
        /// </summary>
        private string lastUpdatedField;
        
        private string actionTypeField;
        
        private string fileNameField;

        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        public bool IsAvailable {
            get {
                return this.isAvailableField;
            }
            set {
                this.isAvailableField = value;
            }
        }
        
        public string newVersion {
            get {
                return this.newVersionField;
            }
            set {
                this.newVersionField = value;
            }
        }
        
        public string LastUpdated {
            get {
                return this.lastUpdatedField;
            }
            set {
                this.lastUpdatedField = value;
            }
        }
        
        public string ActionType {
            get {
                return this.actionTypeField;
            }
            set {
                this.actionTypeField = value;
            }
        }
        
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
    }
    
    /// <summary>
    /// Serialized in both directions: sent by WGFMPRegisterSession and received in arrays from
    /// WGFMPEnumSession. The property names, including the lower-case isRunning, are the XML
    /// element names and must stay as they are.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ZenneBex.com/WGF/")]
    public class WGFSession
    {

        /// <summary>
        /// No range check: any int, including values outside 0 to 65535, is sent unchanged.
        /// </summary>
        private int hostPortField;

        private string[] hostIPsField;

        private string gameTitleField;

        /// <summary>
        /// A byte holds only 0 to 255, and a reply value outside that range makes deserialization
        /// throw.
        /// </summary>
        private byte gameTypeField;

        private bool isRunningField;

        private int playerCntField;

        /// <summary>
        /// A value type, so it is never null. It is written as its hyphenated text form, and a
        /// reply value that is not a valid GUID makes deserialization throw.
        /// </summary>
        private System.Guid sessionIDField;

        private string platformGUIDField;

        private string gameGUIDField;

        public int HostPort
        {
            get
            {
                return this.hostPortField;
            }
            set
            {
                this.hostPortField = value;
            }
        }

        public string[] HostIPs
        {
            get
            {
                return this.hostIPsField;
            }
            set
            {
                this.hostIPsField = value;
            }
        }

        public string GameTitle
        {
            get
            {
                return this.gameTitleField;
            }
            set
            {
                this.gameTitleField = value;
            }
        }

        public byte GameType
        {
            get
            {
                return this.gameTypeField;
            }
            set
            {
                this.gameTypeField = value;
            }
        }

        public bool isRunning
        {
            get
            {
                return this.isRunningField;
            }
            set
            {
                this.isRunningField = value;
            }
        }

        public int PlayerCnt
        {
            get
            {
                return this.playerCntField;
            }
            set
            {
                this.playerCntField = value;
            }
        }

        public System.Guid SessionID
        {
            get
            {
                return this.sessionIDField;
            }
            set
            {
                this.sessionIDField = value;
            }
        }

        public string PlatformGUID
        {
            get
            {
                return this.platformGUIDField;
            }
            set
            {
                this.platformGUIDField = value;
            }
        }

        public string GameGUID
        {
            get
            {
                return this.gameGUIDField;
            }
            set
            {
                this.gameGUIDField = value;
            }
        }
    }

    /// <summary>
    /// Only sent in this file, by WGFCreateMPSession and WGFUpdateMPSessionState;
    /// WGFGetMPSessionState returns a plain string, not this type. GameSessionID is a string here,
    /// unlike the Guid in WGFSession.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ZenneBex.com/WGF/")]
    public class WGFMultiPlayerState {
        
        private string titleField;
        
        /// <summary>
        /// A byte, so only 0 to 255 can be set; the compiler rejects larger constants, and an
        /// unchecked cast from a larger int wraps around.
        /// </summary>
        private byte modusField;
        
        private int playerCountField;
        
        private string gameSessionIDField;
        
        private string platformGUIDField;
        
        private string gameGUIDField;
        
        private string hostIPField;
        
        private string currentPlayerField;
        
        /// <summary>
        /// Carried as one opaque string; the proxy neither builds nor reads its content.
        /// </summary>
        private string gameStateField;

        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        public byte Modus {
            get {
                return this.modusField;
            }
            set {
                this.modusField = value;
            }
        }
        
        public int PlayerCount {
            get {
                return this.playerCountField;
            }
            set {
                this.playerCountField = value;
            }
        }
        
        public string GameSessionID {
            get {
                return this.gameSessionIDField;
            }
            set {
                this.gameSessionIDField = value;
            }
        }
        
        public string PlatformGUID {
            get {
                return this.platformGUIDField;
            }
            set {
                this.platformGUIDField = value;
            }
        }
        
        public string GameGUID {
            get {
                return this.gameGUIDField;
            }
            set {
                this.gameGUIDField = value;
            }
        }
        
        public string HostIP {
            get {
                return this.hostIPField;
            }
            set {
                this.hostIPField = value;
            }
        }
        
        public string CurrentPlayer {
            get {
                return this.currentPlayerField;
            }
            set {
                this.currentPlayerField = value;
            }
        }
        
        public string GameState {
            get {
                return this.gameStateField;
            }
            set {
                this.gameStateField = value;
            }
        }
    }
    
    /// <summary>
    /// Only received, as the elements of the WGFGetTopScores array. mScore, xtra1 to xtra5 and PUID
    /// keep their exact spelling because they are element names in the reply; any other spelling
    /// leaves the property at null or 0.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ZenneBex.com/WGF/")]
    public class WGFScoresOnlineRecord {
        
        private string playerNameField;
        
        /// <summary>
        /// A long, matching the long Score sent by WGFPostScore, so any posted value fits on the
        /// way back.
        /// </summary>
        private long mScoreField;
        
        private string xtra1Field;
        
        private string xtra2Field;
        
        private string xtra3Field;
        
        private string xtra4Field;
        
        private string xtra5Field;
        
        private string pUIDField;
        
        /// <summary>
        /// Kept as a string; no date parsing happens here, so sorting by it compares text, not
        /// times.
        /// </summary>
        private string lastUpdateField;
        
        private string sessionGUIDField;

        public string PlayerName {
            get {
                return this.playerNameField;
            }
            set {
                this.playerNameField = value;
            }
        }
        
        public long mScore {
            get {
                return this.mScoreField;
            }
            set {
                this.mScoreField = value;
            }
        }
        
        public string xtra1 {
            get {
                return this.xtra1Field;
            }
            set {
                this.xtra1Field = value;
            }
        }
        
        public string xtra2 {
            get {
                return this.xtra2Field;
            }
            set {
                this.xtra2Field = value;
            }
        }
        
        public string xtra3 {
            get {
                return this.xtra3Field;
            }
            set {
                this.xtra3Field = value;
            }
        }
        
        public string xtra4 {
            get {
                return this.xtra4Field;
            }
            set {
                this.xtra4Field = value;
            }
        }
        
        public string xtra5 {
            get {
                return this.xtra5Field;
            }
            set {
                this.xtra5Field = value;
            }
        }
        
        public string PUID {
            get {
                return this.pUIDField;
            }
            set {
                this.pUIDField = value;
            }
        }
        
        public string LastUpdate {
            get {
                return this.lastUpdateField;
            }
            set {
                this.lastUpdateField = value;
            }
        }
        
        public string SessionGUID {
            get {
                return this.sessionGUIDField;
            }
            set {
                this.sessionGUIDField = value;
            }
        }
    }
}

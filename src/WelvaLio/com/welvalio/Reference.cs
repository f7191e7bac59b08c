#pragma warning disable 1591

namespace WelvaLio.com.welvalio {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using System.Data;
    
    
    /// <summary>
    /// The binding name and namespace tie every method below to one service description, and
    /// DebuggerStepThrough makes the debugger step over these wrappers rather than into them.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="wsSoap", Namespace="http://tileservice.example/")]
    public class ws : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Sets the default endpoint; every later call uses whatever Url holds at the time of the
        /// call, so assigning Url after construction redirects all operations of this instance to
        /// another server.
        /// </summary>
        public ws() {
            this.Url = "http://design.tileservice.example/ws.asmx";
        }
        
        /// <summary>
        /// The first attribute argument is sent as the SOAPAction and must match the server
        /// exactly. Literal use with the Wrapped style puts each argument in a child element named
        /// after the C# parameter, inside a wrapper element named after the method, so renaming a
        /// parameter here changes the XML and the server no longer binds that value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/GetUpdateInfo", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateInfo GetUpdateInfo(string GameGUID, string Architecture, string Action, string PlatformGUID, int MajorVer, int MinorVer, int BldNumber) {
            // Invoke looks up this method's metadata by the name string, so it must match the C#
            // method name. The array order must follow the parameter order, and the call blocks
            // until the reply arrives or a fault is raised as an exception.
            object[] results = this.Invoke("GetUpdateInfo", new object[] {
                        GameGUID,
                        Architecture,
                        Action,
                        PlatformGUID,
                        MajorVer,
                        MinorVer,
                        BldNumber});
            // With no out or ref parameters, the reply array holds only the return value at index
            // zero.
            return ((UpdateInfo)(results[0]));
        }
        
        /// <summary>
        /// Returns at once with an IAsyncResult; the callback runs when the exchange completes, and
        /// asyncState comes back through IAsyncResult.AsyncState so the caller can tell several
        /// pending calls apart.
        /// </summary>
        public System.IAsyncResult BeginGetUpdateInfo(string GameGUID, string Architecture, string Action, string PlatformGUID, int MajorVer, int MinorVer, int BldNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateInfo", new object[] {
                        GameGUID,
                        Architecture,
                        Action,
                        PlatformGUID,
                        MajorVer,
                        MinorVer,
                        BldNumber}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from the matching Begin call. It waits if the call has not
        /// finished yet, and any error from the exchange surfaces here rather than in Begin.
        /// </summary>
        public UpdateInfo EndGetUpdateInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateInfo)(results[0]));
        }
        
        /// <summary>
        /// Fetches a single image record by ID; its bytes come back as base64 text and are decoded
        /// into TileSetBitmap.rawdata.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/GetBitmap", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TileSetBitmap GetBitmap(long ID) {
            object[] results = this.Invoke("GetBitmap", new object[] {
                        ID});
            return ((TileSetBitmap)(results[0]));
        }
        
        public System.IAsyncResult BeginGetBitmap(long ID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetBitmap", new object[] {
                        ID}, callback, asyncState);
        }
        
        public TileSetBitmap EndGetBitmap(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TileSetBitmap)(results[0]));
        }
        
        /// <summary>
        /// Returns the listing of available sets for the two given IDs, each entry carrying only
        /// name, ID, path and last update rather than any image or sound data.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/EnumTileSets", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TileSetEnum[] EnumTileSets(long CID, long DeviceType) {
            object[] results = this.Invoke("EnumTileSets", new object[] {
                        CID,
                        DeviceType});
            return ((TileSetEnum[])(results[0]));
        }
        
        public System.IAsyncResult BeginEnumTileSets(long CID, long DeviceType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EnumTileSets", new object[] {
                        CID,
                        DeviceType}, callback, asyncState);
        }
        
        public TileSetEnum[] EndEnumTileSets(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TileSetEnum[])(results[0]));
        }
        
        /// <summary>
        /// Downloads a whole set in one reply, with every bitmap, sound and level inside it.
        /// Because the byte arrays travel as base64, a set holding 300,000 bytes of media needs
        /// 400,000 characters of XML before any markup, and the blocking form holds the caller for
        /// that entire transfer.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/DownloadTileSet", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TileSet DownloadTileSet(long ID) {
            object[] results = this.Invoke("DownloadTileSet", new object[] {
                        ID});
            return ((TileSet)(results[0]));
        }
        
        public System.IAsyncResult BeginDownloadTileSet(long ID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DownloadTileSet", new object[] {
                        ID}, callback, asyncState);
        }
        
        public TileSet EndDownloadTileSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TileSet)(results[0]));
        }
        
        /// <summary>
        /// The address string is supplied by the caller and sent as given; the reply is a single
        /// string.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/RegisterPlayer", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RegisterPlayer(string sPlatformGUID, string sGameGUID, string sPlayerGUID, string MyIP) {
            object[] results = this.Invoke("RegisterPlayer", new object[] {
                        sPlatformGUID,
                        sGameGUID,
                        sPlayerGUID,
                        MyIP});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRegisterPlayer(string sPlatformGUID, string sGameGUID, string sPlayerGUID, string MyIP, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterPlayer", new object[] {
                        sPlatformGUID,
                        sGameGUID,
                        sPlayerGUID,
                        MyIP}, callback, asyncState);
        }
        
        public string EndRegisterPlayer(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The PresenceStates value is written as XML text by the serializer, so the enum's member
        /// names must stay in step with the names the service expects.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/SignIn", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SignIn(string sPlatformGUID, string sGameGUID, string sPlayerGUID, string sDevGUID, string MyIP, PresenceStates State) {
            object[] results = this.Invoke("SignIn", new object[] {
                        sPlatformGUID,
                        sGameGUID,
                        sPlayerGUID,
                        sDevGUID,
                        MyIP,
                        State});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSignIn(string sPlatformGUID, string sGameGUID, string sPlayerGUID, string sDevGUID, string MyIP, PresenceStates State, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SignIn", new object[] {
                        sPlatformGUID,
                        sGameGUID,
                        sPlayerGUID,
                        sDevGUID,
                        MyIP,
                        State}, callback, asyncState);
        }
        
        public string EndSignIn(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Unlike SignIn, this takes a session string instead of the platform, game, player and
        /// device strings, and reports its outcome only as a bool.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/UpdatePresence", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UpdatePresence(string sSessionGUID, string MyIP, PresenceStates State) {
            object[] results = this.Invoke("UpdatePresence", new object[] {
                        sSessionGUID,
                        MyIP,
                        State});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdatePresence(string sSessionGUID, string MyIP, PresenceStates State, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdatePresence", new object[] {
                        sSessionGUID,
                        MyIP,
                        State}, callback, asyncState);
        }
        
        public bool EndUpdatePresence(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Nine arguments go out in this exact order; the five extra strings line up by name with
        /// xtra1 to xtra5 in CScoresOnlineRecord, and Score is a long, as is mScore there.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/PostScore", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool PostScore(string sGameGUID, string sMyGUID, string sSessionGUID, long Score, string Xtra1, string Xtra2, string Xtra3, string Xtra4, string Xtra5) {
            object[] results = this.Invoke("PostScore", new object[] {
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
        
        public System.IAsyncResult BeginPostScore(string sGameGUID, string sMyGUID, string sSessionGUID, long Score, string Xtra1, string Xtra2, string Xtra3, string Xtra4, string Xtra5, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PostScore", new object[] {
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
        
        public bool EndPostScore(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Returns the score list for one game and platform as an array of records, in whatever
        /// order the reply lists them.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/GetTopScores", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CScoresOnlineRecord[] GetTopScores(string sGameGUID, string sPlatGUID) {
            object[] results = this.Invoke("GetTopScores", new object[] {
                        sGameGUID,
                        sPlatGUID});
            return ((CScoresOnlineRecord[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetTopScores(string sGameGUID, string sPlatGUID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetTopScores", new object[] {
                        sGameGUID,
                        sPlatGUID}, callback, asyncState);
        }
        
        public CScoresOnlineRecord[] EndGetTopScores(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CScoresOnlineRecord[])(results[0]));
        }
        
        /// <summary>
        /// Takes a numeric session ID, not the session strings used by the presence and score
        /// calls.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/HasPurchasedPJ", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool HasPurchasedPJ(long SessionID) {
            object[] results = this.Invoke("HasPurchasedPJ", new object[] {
                        SessionID});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginHasPurchasedPJ(long SessionID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HasPurchasedPJ", new object[] {
                        SessionID}, callback, asyncState);
        }
        
        public bool EndHasPurchasedPJ(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Returns a DataSet, whose reply carries its own schema along with the rows, so the table
        /// layout is fixed by the service rather than by any class in this namespace.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/ValidPJCustomers", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet ValidPJCustomers(long SessionID) {
            object[] results = this.Invoke("ValidPJCustomers", new object[] {
                        SessionID});
            return ((System.Data.DataSet)(results[0]));
        }
        
        public System.IAsyncResult BeginValidPJCustomers(long SessionID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ValidPJCustomers", new object[] {
                        SessionID}, callback, asyncState);
        }
        
        public System.Data.DataSet EndValidPJCustomers(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Sends one numeric customer ID and returns the reply text unchanged.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/CustomerOptOut", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CustomerOptOut(long CustomerID) {
            object[] results = this.Invoke("CustomerOptOut", new object[] {
                        CustomerID});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginCustomerOptOut(long CustomerID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CustomerOptOut", new object[] {
                        CustomerID}, callback, asyncState);
        }
        
        public string EndCustomerOptOut(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// All five values go out as separate elements in this order; the string reply is returned
        /// unchanged.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tileservice.example/SendEmails", RequestNamespace="http://tileservice.example/", ResponseNamespace="http://tileservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendEmails(long MailerID, bool TestMode, long SEID, string UID, string PWD) {
            object[] results = this.Invoke("SendEmails", new object[] {
                        MailerID,
                        TestMode,
                        SEID,
                        UID,
                        PWD});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendEmails(long MailerID, bool TestMode, long SEID, string UID, string PWD, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendEmails", new object[] {
                        MailerID,
                        TestMode,
                        SEID,
                        UID,
                        PWD}, callback, asyncState);
        }
        
        public string EndSendEmails(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
    
    /// <summary>
    /// The XmlType namespace must equal the service namespace or no element of a reply maps onto
    /// this class. Property names are the element names, so the lower-case newVersion has to stay
    /// spelled exactly as it is.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tileservice.example/")]
    public class UpdateInfo {
        
        private string urlField;
        
        private bool isAvailableField;
        
        private string newVersionField;
        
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
        
        /// <summary>
        /// When the reply omits this element the serializer leaves the field at its default, so a
        /// missing flag reads as false and a missing string stays null.
        /// </summary>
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

        public string FileName
        {
            get
            {
                return this.fileNameField;
            }
            set
            {
                this.fileNameField = value;
            }
        }
    }
    
    /// <summary>
    /// One row of a score listing; mScore is a long so it can hold any value PostScore accepts.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tileservice.example/")]
    public class CScoresOnlineRecord {
        
        private string playerNameField;
        
        private long mScoreField;
        
        private string xtra1Field;
        
        private string xtra2Field;
        
        private string xtra3Field;
        
        private string xtra4Field;
        
        private string xtra5Field;
        
        private string pUIDField;
        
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

        public string SessionGUID
        {
            get
            {
                return this.sessionGUIDField;
            }
            set
            {
                this.sessionGUIDField = value;
            }
        }
    }

    /// <summary>
    /// Describes one level layout. The two ID arrays and the rows array map to repeated child
    /// elements, and StartStone is a plain int copied from the reply.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tileservice.example/")]
    public class LevelDefinitions {
        
        private string levelNameField;
        
        private long idField;
        
        private bool isBackTiledField;
        
        private int startStoneField;
        
        private long[] sndIDsField;
        
        private long[] picIDsField;
        
        private string[] levelRowsField;
        
        public string LevelName {
            get {
                return this.levelNameField;
            }
            set {
                this.levelNameField = value;
            }
        }
        
        public long ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public bool IsBackTiled {
            get {
                return this.isBackTiledField;
            }
            set {
                this.isBackTiledField = value;
            }
        }
        
        public int StartStone {
            get {
                return this.startStoneField;
            }
            set {
                this.startStoneField = value;
            }
        }
        
        public long[] SndIDs {
            get {
                return this.sndIDsField;
            }
            set {
                this.sndIDsField = value;
            }
        }
        
        public long[] PicIDs {
            get {
                return this.picIDsField;
            }
            set {
                this.picIDsField = value;
            }
        }
        
        public string[] LevelRows {
            get {
                return this.levelRowsField;
            }
            set {
                this.levelRowsField = value;
            }
        }
        /// <summary>
        /// The text form of a level is whatever IxroRia.JCh.Serialize returns for this object,
        /// so debugger views and any string concatenation show that output.
        /// </summary>
        public override string ToString()
        {
           return IxroRia.JCh.Serialize(this);
        }        
    }

    /// <summary>
    /// Carries one sound as raw bytes together with a size, a name and an ID; size is its own
    /// element and is never computed from rawdata here.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tileservice.example/")]
    public class TileSetSounds {
        
        private int sizeField;
        
        private byte[] rawdataField;
        
        private string nameField;
        
        private long idField;
        
        public int size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        /// <summary>
        /// The bytes travel as base64 text, so every 3 bytes take 4 characters; a 6,000-byte sound
        /// arrives as 8,000 characters.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] rawdata {
            get {
                return this.rawdataField;
            }
            set {
                this.rawdataField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public long ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        /// <summary>
        /// Same text form as LevelDefinitions, produced by the shared serializer helper.
        /// </summary>
        public override string ToString()
        {
           return IxroRia.JCh.Serialize(this);
        }
    }

    /// <summary>
    /// A full downloadable set: version numbers, ID lists, and the actual bitmap, sound and level
    /// payloads, all read in one deserialization of a DownloadTileSet reply.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tileservice.example/")]
    public class TileSet {
        
        private string nameField;
        
        private int majVerField;
        
        private int minVerField;
        
        private int bldNoField;
        
        private string strInfoField;
        
        private long[] sndIDsField;
        
        private long[] picIDsField;
        
        /// <summary>
        /// Each array maps to a wrapper element holding repeated entries; the element names follow
        /// the property names TBMs, Sounds and Levels.
        /// </summary>
        private TileSetBitmap[] tBMsField;
        
        private TileSetSounds[] soundsField;
        
        private LevelDefinitions[] levelsField;

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
        
        public int MajVer {
            get {
                return this.majVerField;
            }
            set {
                this.majVerField = value;
            }
        }
        
        public int MinVer {
            get {
                return this.minVerField;
            }
            set {
                this.minVerField = value;
            }
        }
        
        public int BldNo {
            get {
                return this.bldNoField;
            }
            set {
                this.bldNoField = value;
            }
        }
        
        public string strInfo {
            get {
                return this.strInfoField;
            }
            set {
                this.strInfoField = value;
            }
        }
        
        public long[] SndIDs {
            get {
                return this.sndIDsField;
            }
            set {
                this.sndIDsField = value;
            }
        }
        
        public long[] PicIDs {
            get {
                return this.picIDsField;
            }
            set {
                this.picIDsField = value;
            }
        }
        
        public TileSetBitmap[] TBMs {
            get {
                return this.tBMsField;
            }
            set {
                this.tBMsField = value;
            }
        }
        
        public TileSetSounds[] Sounds {
            get {
                return this.soundsField;
            }
            set {
                this.soundsField = value;
            }
        }
        
        public LevelDefinitions[] Levels {
            get {
                return this.levelsField;
            }
            set {
                this.levelsField = value;
            }
        }

        /// <summary>
        /// Returns the serializer helper's text form, which can grow large, since it covers every
        /// nested bitmap, sound and level.
        /// </summary>
        public override string ToString()
        {
           return IxroRia.JCh.Serialize(this);
        }
    }
    
    /// <summary>
    /// Same shape as TileSetSounds but a separate type, so images and sounds map to different XML
    /// types in the service namespace.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tileservice.example/")]
    public class TileSetBitmap {
        
        private int sizeField;
        
        private byte[] rawdataField;
        
        private string nameField;
        
        private long idField;
        
        public int size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] rawdata {
            get {
                return this.rawdataField;
            }
            set {
                this.rawdataField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public long ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
         /// <summary>
         /// Text form comes from the same serializer helper as the other payload classes.
         /// </summary>
         public override string ToString()
         {
           return IxroRia.JCh.Serialize(this);
         }
    }
    
    /// <summary>
    /// A light listing entry returned by EnumTileSets, carrying an ID to pass to DownloadTileSet or
    /// GetBitmap and no media of its own.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tileservice.example/")]
    public class TileSetEnum {
        
        private string nameField;
        
        private long idField;
        
        private string pathField;

        private string lastUpdateField;

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public long ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string Path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }

        public string LastUpdate
        {
            get
            {
                return this.lastUpdateField;
            }
            set
            {
                this.lastUpdateField = value;
            }
        }

        /// <summary>
        /// Builds the ID in brackets followed by the name: ID 42 and name Dragons give "(42)
        /// Dragons". A null name yields "(42) ", since concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            return "(" + ID.ToString() + ") " + Name;
        }

    }
}

#pragma warning restore 1591

/*
 * Mirrors the web service's presence states as an XML-serializable enum, with each member taking
 * its integer value from the matching PresenceStates member so that values cast between them
 * unchanged.
 */
using System;
using System.Web.Services;
using System.Data.SqlClient;
using System.Net.Sockets;
using WelvaLio.com.welvalio;

namespace IxroRia.WebGameFrame
{
    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://ZenneBex.com/WGF/")]
    public enum WGFPresenceStates
    {
        Offline = (int)PresenceStates.Offline,
        Online = (int)PresenceStates.Online,
        Playing = (int)PresenceStates.Playing,
        Busy = (int)PresenceStates.Busy,
        Away = (int)PresenceStates.Away
    }
}

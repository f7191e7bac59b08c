#!/usr/bin/env python3
"""Stand-in for the game's web services (scores, web lobby, tile sets, updates).

A plain HTTP server for this machine only: the game reaches it through the
http_proxy setting, so every request names the real host in its request line
(http://scores.example/WGF.asmx, ...). It answers, in the proxies' literal
wrapped SOAP, the operations the game calls: the WGF scores and lobby
operations (src/IxroRia/WebGameFrame/Reference.cs) and the ws tile-set and
update operations (src/WelvaLio/com/welvalio/Reference.cs), and a plain GET of
an update's address. Players, sessions, scores and lobby sessions are kept in
memory. The tile sets it holds are the WelvaLio_<ID>.TileSet files beside it,
the updates the <Name>_<major>.<minor>.<build>.<FORMAT> files beside it.

    python3 stubs/webservices/server.py --port 8099
"""
import argparse
import datetime
import os
import re
import threading
import uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import quote, unquote, urlsplit
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/"
UPDATE_FILE = re.compile(r"^(.+)_(\d+)\.(\d+)\.(\d+)\.([A-Za-z0-9]+)$")
TILESET_FILE = re.compile(r"^WelvaLio_(\d+)\.TileSet$", re.IGNORECASE)

lock = threading.Lock()
devices = {}        # device GUID -> registration
sessions = {}       # session GUID -> sign-in and presence
scores = {}         # (game GUID, session GUID) -> score record
lobby = {}          # lobby session ID -> WGFSession fields


def bare(guid):
    return (guid or "").strip("{}").lower()


def now():
    return datetime.datetime.now().strftime("%Y-%m-%dT%H:%M:%S")


def file_date(path):
    return datetime.date.fromtimestamp(os.path.getmtime(path)).isoformat()


def el(name, value):
    """One element of the reply; None is left out, as XmlSerializer does."""
    if value is None:
        return ""
    if isinstance(value, bool):
        value = "true" if value else "false"
    return "<%s>%s</%s>" % (name, escape(str(value)), name)


def elements(fields):
    return "".join(el(k, v) for k, v in fields)


# ---- WGF: scores service and web lobby ----

def wgf_register_player(a):
    guid = "{%s}" % str(uuid.uuid4()).upper()
    with lock:
        devices[bare(guid)] = {"platform": a.get("sPlatformGUID"), "game": a.get("sGameGUID"),
                               "player": bare(a.get("sPlayerGUID")), "ip": a.get("MyIP")}
    return el("WGFRegisterPlayerResult", guid)


def wgf_sign_in(a):
    guid = "{%s}" % uuid.uuid4()
    with lock:
        sessions[bare(guid)] = {"platform": a.get("sPlatformGUID"), "game": a.get("sGameGUID"),
                                "player": bare(a.get("sPlayerGUID")), "device": bare(a.get("sDevGUID")),
                                "ip": a.get("MyIP"), "state": a.get("State")}
    return el("WGFSignInResult", guid)


def wgf_update_presence(a):
    with lock:
        session = sessions.get(bare(a.get("sSessionGUID")))
        if session is not None:
            session["ip"] = a.get("MyIP")
            session["state"] = a.get("State")
    return el("WGFUpdatePresenceResult", session is not None)


def wgf_post_score(a):
    game, session = bare(a.get("sGameGUID")), bare(a.get("sSessionGUID"))
    record = {"PlayerName": "Anonymous",  # no account is associated; the game shows xtra5 then
              "mScore": int(a.get("Score") or 0),
              "PUID": bare(a.get("sMyGUID")), "LastUpdate": now(), "SessionGUID": session}
    for i in range(1, 6):
        record["xtra%d" % i] = a.get("Xtra%d" % i)
    with lock:
        scores[(game, session)] = record
    return el("WGFPostScoreResult", True)


def wgf_get_top_scores(a):
    game = bare(a.get("sGameGUID"))
    with lock:
        kept = [r for (g, _), r in scores.items() if g == game]
    kept.sort(key=lambda r: r["mScore"], reverse=True)
    names = ("PlayerName", "mScore", "xtra1", "xtra2", "xtra3", "xtra4", "xtra5", "PUID", "LastUpdate", "SessionGUID")
    rows = "".join("<WGFScoresOnlineRecord>%s</WGFScoresOnlineRecord>" % elements((n, r[n]) for n in names)
                   for r in kept[:10])
    return "<WGFGetTopScoresResult>%s</WGFGetTopScoresResult>" % rows


def wgf_mp_register_session(a, body):
    node = next((c for c in body if local(c.tag) == "mySession"), None)
    if node is None:
        return el("WGFMPRegisterSessionResult", "<ERR>No session given")
    fields = {local(c.tag): c for c in node}
    sid = str(uuid.uuid4())
    with lock:
        lobby[sid] = {
            "HostPort": text(fields.get("HostPort"), "0"),
            "HostIPs": [c.text or "" for c in fields["HostIPs"]] if "HostIPs" in fields else [],
            "GameTitle": text(fields.get("GameTitle")),
            "GameType": text(fields.get("GameType"), "0"),
            "isRunning": text(fields.get("isRunning"), "false"),
            "PlayerCnt": text(fields.get("PlayerCnt"), "0"),
            "PlatformGUID": text(fields.get("PlatformGUID")),
            "GameGUID": text(fields.get("GameGUID")),
        }
    return el("WGFMPRegisterSessionResult", sid)


def wgf_mp_update_session(a):
    sid = bare(a.get("SessionID"))
    with lock:
        session = lobby.get(sid)
        if session is not None:
            session["PlayerCnt"] = a.get("PlayerCnt") or "0"
            session["isRunning"] = a.get("IsRunning") or "false"
    return el("WGFMPUpdateSessionResult", sid if session is not None else "<ERR>Unknown session")


def wgf_mp_unregister_session(a):
    sid = bare(a.get("SessionID"))
    with lock:
        found = lobby.pop(sid, None) is not None
    return el("WGFMPUnRegisterSessionResult", sid if found else "<ERR>Unknown session")


def wgf_mp_enum_session(a):
    game, platform, most = bare(a.get("GameID")), bare(a.get("PlatformID")), int(a.get("max") or 0)
    with lock:
        found = [(sid, s) for sid, s in lobby.items()
                 if bare(s["GameGUID"]) == game and (not platform or bare(s["PlatformGUID"]) == platform)]
    if most > 0:
        found = found[:most]
    rows = ""
    for sid, s in found:
        ips = "".join(el("string", ip) for ip in s["HostIPs"])
        rows += "<WGFSession>%s<HostIPs>%s</HostIPs>%s</WGFSession>" % (
            el("HostPort", s["HostPort"]), ips,
            elements([("GameTitle", s["GameTitle"]), ("GameType", s["GameType"]), ("isRunning", s["isRunning"]),
                      ("PlayerCnt", s["PlayerCnt"]), ("SessionID", sid), ("PlatformGUID", s["PlatformGUID"]),
                      ("GameGUID", s["GameGUID"])]))
    return "<WGFMPEnumSessionResult>%s</WGFMPEnumSessionResult>" % rows


# ---- ws: tile-set and update service ----

def tile_sets():
    """The sets held: ID (from the file name), name and date of each WelvaLio_<ID>.TileSet."""
    held = []
    for name in sorted(os.listdir(HERE)):
        m = TILESET_FILE.match(name)
        if m:
            path = os.path.join(HERE, name)
            held.append((int(m.group(1)), ET.parse(path).getroot().findtext("Name"), name, file_date(path)))
    return held


def ws_enum_tile_sets(a):
    rows = "".join("<TileSetEnum>%s</TileSetEnum>" % elements([("Name", n), ("ID", i), ("Path", f), ("LastUpdate", d)])
                   for i, n, f, d in tile_sets())
    return "<EnumTileSetsResult>%s</EnumTileSetsResult>" % rows


def ws_download_tile_set(a):
    wanted = int(a.get("ID") or 0)
    for i, _, f, _ in tile_sets():
        if i == wanted:
            root = ET.parse(os.path.join(HERE, f)).getroot()
            inner = "".join(ET.tostring(c, encoding="unicode") for c in root)
            return "<DownloadTileSetResult>%s</DownloadTileSetResult>" % inner
    return ""  # no such set: the proxy hands back null


def ws_get_update_info(a, host):
    """The newest update file in the format asked for (Action) that is newer than the version asked about."""
    asked = tuple(int(a.get(k) or 0) for k in ("MajorVer", "MinorVer", "BldNumber"))
    best = None
    for name in os.listdir(HERE):
        m = UPDATE_FILE.match(name)
        if m and m.group(5).upper() == (a.get("Action") or "").upper():
            version = tuple(int(m.group(i)) for i in (2, 3, 4))
            if version > asked and (best is None or version > best[0]):
                best = (version, name)
    if best is None:
        return "<GetUpdateInfoResult>%s</GetUpdateInfoResult>" % el("IsAvailable", False)
    version, name = best
    return "<GetUpdateInfoResult>%s</GetUpdateInfoResult>" % elements([
        ("Url", "http://%s/updates/%s" % (host, quote(name))), ("IsAvailable", True),
        ("newVersion", "%d.%d.%d" % version), ("LastUpdated", file_date(os.path.join(HERE, name))),
        ("ActionType", os.path.splitext(name)[1][1:].upper()), ("FileName", name)])


WGF_NS = "http://ZenneBex.com/WGF/"
WS_NS = "http://tileservice.example/"
OPERATIONS = {
    (WGF_NS, "WGFRegisterPlayer"): wgf_register_player,
    (WGF_NS, "WGFSignIn"): wgf_sign_in,
    (WGF_NS, "WGFUpdatePresence"): wgf_update_presence,
    (WGF_NS, "WGFPostScore"): wgf_post_score,
    (WGF_NS, "WGFGetTopScores"): wgf_get_top_scores,
    (WGF_NS, "WGFMPRegisterSession"): wgf_mp_register_session,
    (WGF_NS, "WGFMPUpdateSession"): wgf_mp_update_session,
    (WGF_NS, "WGFMPUnRegisterSession"): wgf_mp_unregister_session,
    (WGF_NS, "WGFMPEnumSession"): wgf_mp_enum_session,
    (WS_NS, "EnumTileSets"): ws_enum_tile_sets,
    (WS_NS, "DownloadTileSet"): ws_download_tile_set,
    (WS_NS, "GetUpdateInfo"): ws_get_update_info,
}


def local(tag):
    return tag.rsplit("}", 1)[-1]


def text(node, default=None):
    return default if node is None or node.text is None else node.text


def envelope(inner):
    return ('<?xml version="1.0" encoding="utf-8"?>'
            '<soap:Envelope xmlns:soap="%s" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" '
            'xmlns:xsd="http://www.w3.org/2001/XMLSchema"><soap:Body>%s</soap:Body></soap:Envelope>'
            % (SOAP_NS, inner)).encode("utf-8")


def fault(message):
    return envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>%s</faultstring></soap:Fault>"
                    % escape(message))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def host(self):
        return self.headers.get("Host") or urlsplit(self.path).netloc

    def reply(self, status, body, ctype):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            request = next(iter(ET.fromstring(data).find("{%s}Body" % SOAP_NS)))
        except (ET.ParseError, TypeError, StopIteration):
            return self.reply(500, fault("No SOAP request"), "text/xml; charset=utf-8")
        ns, op = request.tag[1:].split("}", 1) if request.tag.startswith("{") else ("", request.tag)
        handler = OPERATIONS.get((ns, op))
        if handler is None:
            return self.reply(500, fault("Unknown operation " + op), "text/xml; charset=utf-8")
        args = {local(c.tag): c.text or "" for c in request}  # an element sent empty is "", one left out None
        self.log_message("%s", op)
        if handler is wgf_mp_register_session:
            result = handler(args, request)
        elif handler is ws_get_update_info:
            result = handler(args, self.host())
        else:
            result = handler(args)
        body = '<%sResponse xmlns="%s">%s</%sResponse>' % (op, ns, result, op)
        self.reply(200, envelope(body), "text/xml; charset=utf-8")

    def do_GET(self):
        path = unquote(urlsplit(self.path).path)
        name = path[len("/updates/"):] if path.startswith("/updates/") else ""
        if not UPDATE_FILE.match(name) or not os.path.isfile(os.path.join(HERE, name)):
            return self.reply(404, b"not found", "text/plain")
        with open(os.path.join(HERE, name), "rb") as f:
            self.reply(200, f.read(), "application/octet-stream")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8099)
    port = parser.parse_args().port
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("web services stand-in on http://127.0.0.1:%d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

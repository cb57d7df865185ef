#!/usr/bin/env python3
"""Stand-in for the drive REST API (v1.0 "graph" style) and its OAuth2 v2.0 sign-in host, on one
port, for 044's TElOneDriveDataStorage pointed at it by ServiceURL. One personal drive, its
files under a local folder. The token endpoint takes the one authorization code given on the
command line or a refresh token it issued; every API call needs "Authorization: Bearer <token>"
with a token it issued, but for upload-session and download URLs (which it hands out itself).

    python3 driveapi.py PORT ROOT CODE
"""
import http.server, json, os, re, secrets, sys, urllib.parse

PORT, ROOT, CODE = int(sys.argv[1]), sys.argv[2], sys.argv[3]
BASE = "http://127.0.0.1:%d" % PORT
DRIVE = "drive1"
TOKENS, REFRESH, SESSIONS = set(), set(), {}


def local(path):
    full = os.path.normpath(os.path.join(ROOT, path.strip("/")))
    if full != os.path.normpath(ROOT) and not full.startswith(os.path.normpath(ROOT) + os.sep):
        raise ValueError(path)
    return full


def item_id(path):
    return "root" if not path.strip("/") else "I" + path.strip("/").encode().hex()


def id_path(i):
    return "" if i == "root" else bytes.fromhex(i[1:]).decode()


def item(path):
    path = path.strip("/")
    full = local(path)
    res = {"id": item_id(path), "name": os.path.basename(path) if path else "root",
           "parentReference": {"driveId": DRIVE, "id": item_id(os.path.dirname(path)), "path": "/drive/root:/" + os.path.dirname(path)}}
    if not path:
        res.update({"root": {}, "folder": {"childCount": len(os.listdir(full))}, "size": 0})
        del res["parentReference"]
    elif os.path.isdir(full):
        res.update({"folder": {"childCount": len(os.listdir(full))}, "size": 0})
    else:
        res.update({"file": {"mimeType": "application/octet-stream"}, "size": os.path.getsize(full),
                    "@microsoft.graph.downloadUrl": BASE + "/download/" + item_id(path)})
    return res


def drive():
    used = sum(os.path.getsize(os.path.join(d, f)) for d, _, fs in os.walk(ROOT) for f in fs)
    return {"id": DRIVE, "driveType": "personal", "name": "OneDrive", "owner": {"user": {"displayName": "Stand-in User"}},
            "quota": {"state": "normal", "total": 1 << 30, "used": used, "remaining": (1 << 30) - used, "deleted": 0}}


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, code, body=b"", ctype="application/json", headers=()):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        self.send_response(code)
        if code != 204:
            self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in headers:
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(body)

    def error(self, code, tag, message=""):
        self.reply(code, {"error": {"code": tag, "message": message or tag}})

    def tokens(self):
        access, refresh = secrets.token_hex(16), secrets.token_hex(16)
        TOKENS.add(access)
        REFRESH.add(refresh)
        return self.reply(200, {"token_type": "Bearer", "expires_in": 3600, "access_token": access, "refresh_token": refresh,
                                "scope": "files.readwrite.all offline_access"})

    def handle_any(self, method):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        url = urllib.parse.urlsplit(self.path)
        path, query = urllib.parse.unquote(url.path), urllib.parse.parse_qs(url.query)
        try:
            if path == "/common/oauth2/v2.0/token" and method == "POST":
                form = urllib.parse.parse_qs(body.decode())
                grant = form.get("grant_type", [""])[0]
                if grant == "authorization_code" and form.get("code", [""])[0] == CODE:
                    return self.tokens()
                if grant == "refresh_token" and form.get("refresh_token", [""])[0] in REFRESH:
                    REFRESH.discard(form["refresh_token"][0])
                    return self.tokens()
                return self.reply(400, {"error": "invalid_grant", "error_description": "code or refresh token not valid"})
            if path.startswith("/upload/"):
                return self.upload(method, path[8:], body)
            if path.startswith("/download/") and method == "GET":
                full = local(id_path(path[10:]))
                if not os.path.isfile(full):
                    return self.error(404, "itemNotFound")
                with open(full, "rb") as f:
                    data = f.read()
                m = re.match(r"bytes=(\d+)-(\d*)$", self.headers.get("Range") or "")
                if m:
                    data = data[int(m.group(1)):int(m.group(2)) + 1 if m.group(2) else None]
                    return self.reply(206, data, "application/octet-stream")
                return self.reply(200, data, "application/octet-stream")
            auth = self.headers.get("Authorization") or ""
            if not auth.startswith("Bearer ") or auth[7:] not in TOKENS:
                return self.error(401, "InvalidAuthenticationToken", "Access token is empty or not valid")
            m = re.match(r"/v1\.0/(?:me/drive|drives/" + DRIVE + r")(.*)$", path)
            if not m:
                return self.error(404, "itemNotFound")
            rest = m.group(1)
            if rest == "" and method == "GET":
                return self.reply(200, drive())
            return self.items(method, rest, query, body)
        except (KeyError, ValueError, OSError) as e:
            return self.error(400, "invalidRequest", str(e))

    def items(self, method, rest, query, body):
        # /root, /root:/a/b:, /items/ID, /items/ID:/name: — then "", /children, /content, /createUploadSession
        m = re.match(r"(?:/root|/items/([^/:]+))(?::(/[^:]*):?)?(/children|/content|/createUploadSession)?$", rest)
        if not m:
            return self.error(400, "invalidRequest", rest)
        path = id_path(m.group(1)) if m.group(1) else ""
        if m.group(2):
            path = path.rstrip("/") + "/" + m.group(2).strip("/")
        full, suffix = local(path), m.group(3) or ""
        if suffix == "/content" and method == "PUT":
            if not os.path.isdir(os.path.dirname(full)):
                return self.error(404, "itemNotFound")
            existed = os.path.exists(full)
            with open(full, "wb") as f:
                f.write(body)
            return self.reply(200 if existed else 201, item(path))
        if suffix == "/createUploadSession" and method == "POST":
            sid = secrets.token_hex(8)
            SESSIONS[sid] = {"path": path, "data": bytearray()}
            return self.reply(200, {"uploadUrl": BASE + "/upload/" + sid, "nextExpectedRanges": ["0-"]})
        if not os.path.exists(full):
            return self.error(404, "itemNotFound")
        if suffix == "" and method == "GET":
            return self.reply(200, item(path))
        if suffix == "" and method == "DELETE":
            os.remove(full) if os.path.isfile(full) else os.rmdir(full)
            return self.reply(204)
        if suffix == "/children" and method == "GET":
            names = sorted(os.listdir(full))
            if query.get("$filter") == ["folder ne null"]:
                names = [n for n in names if os.path.isdir(os.path.join(full, n))]
            return self.reply(200, {"value": [item(path.rstrip("/") + "/" + n) for n in names]})
        return self.error(405, "invalidRequest", method + " " + rest)

    def upload(self, method, sid, body):
        s = SESSIONS.get(sid)
        if s is None:
            return self.error(404, "itemNotFound", "no such upload session")
        if method == "DELETE":
            del SESSIONS[sid]
            return self.reply(204)
        if method == "GET":
            return self.reply(200, {"nextExpectedRanges": ["%d-" % len(s["data"])]})
        m = re.match(r"bytes (\d+)-(\d+)/(\d+)$", self.headers.get("Content-Range") or "")
        if method != "PUT" or not m or int(m.group(1)) != len(s["data"]) or int(m.group(2)) - int(m.group(1)) + 1 != len(body):
            return self.error(416, "invalidRange", "expected the range from %d" % len(s["data"]))
        s["data"] += body
        if len(s["data"]) < int(m.group(3)):
            return self.reply(202, {"nextExpectedRanges": ["%d-" % len(s["data"])]})
        full = local(s["path"])
        existed = os.path.exists(full)
        with open(full, "wb") as f:
            f.write(s["data"])
        del SESSIONS[sid]
        return self.reply(200 if existed else 201, item(s["path"]))

    def do_GET(self):
        self.handle_any("GET")

    def do_POST(self):
        self.handle_any("POST")

    def do_PUT(self):
        self.handle_any("PUT")

    def do_DELETE(self):
        self.handle_any("DELETE")


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

#!/usr/bin/env python3
"""Stand-in for the drive v2 REST API (www.googleapis.com/drive/v2 and its /upload twin on one port),
for 044's TElGoogleDriveDataStorage pointed at it by ServiceURL. Serves what the store's files,
trash and permissions calls send: files get/insert (metadata or multipart)/patch (POST with
X-HTTP-Method-Override)/update (uploadType=media)/trash/untrash/list (q terms "'ID' in parents",
"trashed = ...", "title = '...'", "mimeType = '...'"), content (alt=media), permissions
list/get/insert/patch/delete. Files live in memory; every call needs
"Authorization: Bearer <token>"; If-Match is checked against a file's etag.

    python3 driveapi.py TOKEN        (prints the port it listens on, on 127.0.0.1)
"""
import hashlib, http.server, json, re, sys, time, urllib.parse, uuid

TOKEN = sys.argv[1]
FOLDER = "application/vnd.google-apps.folder"
ROOT = "0AroOt"
OWNER = {"kind": "drive#permission", "id": "owner", "role": "owner", "type": "user", "emailAddress": "owner@example.org",
         "value": "owner@example.org", "name": "Owner", "additionalRoles": [], "withLink": False}
now = lambda: time.strftime("%Y-%m-%dT%H:%M:%S.000Z", time.gmtime())
files = {ROOT: {"id": ROOT, "title": "My Drive", "mimeType": FOLDER, "description": "", "parents": [], "content": b"",
                "labels": dict.fromkeys(["hidden", "restricted", "starred", "trashed", "viewed"], False),
                "createdDate": now(), "modifiedDate": now(), "permissions": [dict(OWNER)], "version": 1}}


def etag(f):
    return '"' + hashlib.sha1(("%s/%d" % (f["id"], f["version"])).encode()).hexdigest()[:20] + '"'


def perm_etag(p):
    return '"' + hashlib.sha1(json.dumps(p, sort_keys=True).encode()).hexdigest()[:20] + '"'


class Failure(Exception):
    def __init__(self, code, reason, message):
        self.code, self.reason, self.message = code, reason, message


def resolve(fid):
    fid = ROOT if fid == "root" else fid
    if fid not in files:
        raise Failure(404, "notFound", "File not found: " + fid)
    return files[fid]


def resource(f, host):
    r = {"kind": "drive#file", "id": f["id"], "etag": etag(f), "title": f["title"], "mimeType": f["mimeType"],
         "description": f["description"], "labels": dict(f["labels"]), "createdDate": f["createdDate"],
         "modifiedDate": f["modifiedDate"], "editable": True, "ownerNames": ["Owner"],
         "parents": [{"kind": "drive#parentReference", "id": p, "isRoot": p == ROOT} for p in f["parents"]],
         "selfLink": "http://%s/drive/v2/files/%s" % (host, f["id"]), "userPermission": dict(OWNER, etag=perm_etag(OWNER))}
    if not f["mimeType"].startswith("application/vnd.google-apps."):
        r.update({"downloadUrl": "http://%s/drive/v2/files/%s?alt=media" % (host, f["id"]), "fileSize": str(len(f["content"])),
                  "md5Checksum": hashlib.md5(f["content"]).hexdigest(), "quotaBytesUsed": str(len(f["content"])),
                  "originalFilename": f["title"]})
    return r


def apply_entry(f, entry):
    for key in ("title", "description", "mimeType", "modifiedDate"):
        if key in entry:
            f[key] = entry[key]
    f["labels"].update({k: bool(v) for k, v in entry.get("labels", {}).items() if k in f["labels"]})
    if "parents" in entry:
        f["parents"] = [resolve(p["id"])["id"] for p in entry["parents"]]


def new_file(entry, content=b""):
    fid = uuid.uuid4().hex[:16]
    f = {"id": fid, "title": "Untitled", "mimeType": "application/octet-stream", "description": "", "parents": [ROOT],
         "content": content, "labels": dict.fromkeys(["hidden", "restricted", "starred", "trashed", "viewed"], False),
         "createdDate": now(), "modifiedDate": now(), "permissions": [dict(OWNER)], "version": 1}
    apply_entry(f, entry)
    files[fid] = f
    return f


def matches(f, q):
    for term in re.findall(r"'((?:[^'\\]|\\.)*)' in parents|(\w+) = ('(?:[^'\\]|\\.)*'|true|false)", q):
        parent, key, value = term
        if parent:
            if resolve(parent.replace("\\'", "'"))["id"] not in f["parents"]:
                return False
        elif key == "trashed":
            if f["labels"]["trashed"] != (value == "true"):
                return False
        elif key in ("title", "mimeType"):
            if f[key] != value[1:-1].replace("\\'", "'").replace("\\\\", "\\"):
                return False
    return True


def multipart(body, ctype):
    boundary = re.search(r'boundary="?([^";]+)', ctype).group(1).encode()
    parts = [p for p in body.split(b"--" + boundary) if p.strip() not in (b"", b"--")]
    out = []
    for p in parts:
        head, _, data = p.lstrip(b"\r\n").partition(b"\r\n\r\n")
        out.append(data[:-2] if data.endswith(b"\r\n") else data)
    return json.loads(out[0] or b"{}"), out[1] if len(out) > 1 else b""


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, code, body=b"", ctype="application/json"):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        self.send_response(code)
        if body:
            self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def handle_any(self, method):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            if self.headers.get("Authorization") != "Bearer " + TOKEN:
                raise Failure(401, "authError", "Invalid Credentials")
            method = self.headers.get("X-HTTP-Method-Override", method)
            url = urllib.parse.urlsplit(self.path)
            query = dict(urllib.parse.parse_qsl(url.query))
            path = url.path
            upload = path.startswith("/upload")
            if upload:
                path = path[len("/upload"):]
            m = re.fullmatch(r"/drive/v2/files(?:/([^/]+))?(?:/(trash|untrash|permissions))?(?:/([^/]+))?", path)
            if not m:
                raise Failure(404, "notFound", "Not Found")
            fid, action, sub = [urllib.parse.unquote(x) if x else x for x in m.groups()]
            return self.dispatch(method, fid, action, sub, query, body, upload)
        except Failure as e:
            self.reply(e.code, {"error": {"errors": [{"domain": "global", "reason": e.reason, "message": e.message}],
                                          "code": e.code, "message": e.message}})

    def check_etag(self, f):
        want = self.headers.get("If-Match")
        if want and want != etag(f):
            raise Failure(412, "conditionNotMet", "Precondition Failed")

    def changed(self, f):
        f["version"] += 1
        f["modifiedDate"] = now()

    def dispatch(self, method, fid, action, sub, query, body, upload):
        host = self.headers.get("Host")
        if fid is None:
            if method == "GET":
                found = [f for f in files.values() if f["id"] != ROOT and matches(f, query.get("q", ""))]
                start = int(query.get("pageToken") or 0)
                size = int(query.get("maxResults") or 100)
                page = {"kind": "drive#fileList", "items": [resource(f, host) for f in found[start:start + size]]}
                if start + size < len(found):
                    page["nextPageToken"] = str(start + size)
                return self.reply(200, page)
            if method == "POST":
                if upload and query.get("uploadType") == "multipart":
                    entry, content = multipart(body, self.headers.get("Content-Type", ""))
                else:
                    entry, content = json.loads(body or b"{}"), b""
                return self.reply(200, resource(new_file(entry, content), host))
        f = resolve(fid)
        if action is None:
            if method == "GET":
                if query.get("alt") == "media":
                    return self.reply(200, f["content"], "application/octet-stream")
                return self.reply(200, resource(f, host))
            if method == "PATCH":
                self.check_etag(f)
                apply_entry(f, json.loads(body or b"{}"))
                self.changed(f)
                return self.reply(200, resource(f, host))
            if method == "PUT" and upload:
                self.check_etag(f)
                f["content"] = body
                self.changed(f)
                return self.reply(200, resource(f, host))
        if action in ("trash", "untrash") and method == "POST":
            self.check_etag(f)
            f["labels"]["trashed"] = action == "trash"
            self.changed(f)
            return self.reply(200, resource(f, host))
        if action == "permissions":
            return self.permissions(method, f, sub, body)
        raise Failure(405, "methodNotAllowed", "Method Not Allowed")

    def permissions(self, method, f, pid, body):
        shown = lambda p: dict(p, etag=perm_etag(p))
        if pid is None:
            if method == "GET":
                return self.reply(200, {"kind": "drive#permissionList", "etag": etag(f), "items": [shown(p) for p in f["permissions"]]})
            if method == "POST":
                entry = json.loads(body or b"{}")
                if entry.get("role") not in ("reader", "writer", "owner") or entry.get("type") not in ("user", "group", "domain", "anyone"):
                    raise Failure(400, "invalid", "Invalid permission")
                p = {"kind": "drive#permission", "id": uuid.uuid4().hex[:12], "role": entry["role"], "type": entry["type"],
                     "value": entry.get("value", ""), "emailAddress": entry.get("value", ""), "name": entry.get("value", ""),
                     "additionalRoles": entry.get("additionalRoles", []), "withLink": bool(entry.get("withLink"))}
                f["permissions"].append(p)
                return self.reply(200, shown(p))
        match = [p for p in f["permissions"] if p["id"] == pid]
        if not match:
            raise Failure(404, "notFound", "Permission not found: %s" % pid)
        p = match[0]
        want = self.headers.get("If-Match")
        if method in ("PATCH", "DELETE") and want and want != perm_etag(p):
            raise Failure(412, "conditionNotMet", "Precondition Failed")
        if method == "GET":
            return self.reply(200, shown(p))
        if method == "PATCH":
            entry = json.loads(body or b"{}")
            p.update({k: entry[k] for k in ("role", "additionalRoles") if k in entry})
            return self.reply(200, shown(p))
        if method == "DELETE":
            f["permissions"].remove(p)
            return self.reply(204)
        raise Failure(405, "methodNotAllowed", "Method Not Allowed")

    def do_GET(self):
        self.handle_any("GET")

    def do_POST(self):
        self.handle_any("POST")

    def do_PUT(self):
        self.handle_any("PUT")

    def do_DELETE(self):
        self.handle_any("DELETE")


server = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()

#!/usr/bin/env python3
"""Stand-in for the legacy drive REST API (v5.0 JSON: objects by ID, a folder's items at
ID/files, contents at ID/content, comments at ID/comments), for 044's TElSkyDriveDataStorage
pointed at it by ServiceURL. Files live under a local folder, comments in memory; every call
needs "Authorization: Bearer <token>".

    python3 liveapi.py PORT ROOT TOKEN
"""
import http.server, json, os, shutil, sys, time, urllib.parse

PORT, ROOT, TOKEN = int(sys.argv[1]), sys.argv[2], sys.argv[3]
BASE = "http://127.0.0.1:%d/v5.0/" % PORT
COMMENTS, IDS, DESCRIPTIONS = {}, {}, {}


def local(path):
    full = os.path.normpath(os.path.join(ROOT, path.strip("/")))
    if full != os.path.normpath(ROOT) and not full.startswith(os.path.normpath(ROOT) + os.sep):
        raise ValueError(path)
    return full


def obj_id(path):
    """An object keeps its ID through renames and moves, as the service's do."""
    path = path.strip("/")
    if not path:
        return "folder.root"
    for i, p in IDS.items():
        if p == path:
            return i
    i = ("folder." if os.path.isdir(local(path)) else "file.") + "%x" % (len(IDS) + 1)
    IDS[i] = path
    return i


def id_path(i):
    return "" if i == "folder.root" else IDS[i]


def moved(old, new):
    for i, p in list(IDS.items()):
        if p == old or p.startswith(old + "/"):
            IDS[i] = new + p[len(old):]


def iso(t):
    return time.strftime("%Y-%m-%dT%H:%M:%S+0000", time.gmtime(t))


def record(path):
    path = path.strip("/")
    full = local(path)
    i = obj_id(path)
    res = {"id": i, "name": os.path.basename(path) if path else "SkyDrive", "from": {"id": "user.1", "name": "Stand-in User"},
           "created_time": iso(os.path.getmtime(full)),
           "updated_time": iso(os.path.getmtime(full)), "description": DESCRIPTIONS.get(i, ""), "comments_count": len(COMMENTS.get(i, [])), "comments_enabled": True,
           "shared_with": {"access": "Just me"}}
    if path:
        res["parent_id"] = obj_id(os.path.dirname(path))
    if os.path.isdir(full):
        res.update({"type": "folder", "count": len(os.listdir(full)), "size": 0, "upload_location": BASE + i + "/files/"})
    else:
        res.update({"type": "file", "size": os.path.getsize(full), "source": BASE + i + "/content"})
    return res


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, code, body=b"", ctype="application/json"):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        self.send_response(code)
        if code != 204:
            self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def error(self, code, tag, message):
        self.reply(code, {"error": {"code": tag, "message": message}})

    def handle_any(self, method):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.headers.get("Authorization") != "Bearer " + TOKEN:
            return self.error(401, "request_token_invalid", "The access token isn't valid.")
        url = urllib.parse.urlsplit(self.path)
        query = urllib.parse.parse_qs(url.query)
        parts = urllib.parse.unquote(url.path).split("/")[2:]
        if parts[:2] == ["me", "skydrive"]:  # the user's root folder
            parts = ["folder.root"] + parts[2:]
        try:
            data = json.loads(body) if body and self.headers.get("Content-Type", "").startswith("application/json") else {}
            if parts == ["me"] and method == "GET":
                return self.reply(200, {"id": "user.1", "name": "Stand-in User", "first_name": "Stand-in", "last_name": "User", "locale": "en_US"})
            path = id_path(parts[0])
            full = local(path)
            if not os.path.exists(full):
                return self.error(404, "resource_not_found", "The resource could not be found.")
            rest = parts[1:]
            if rest == [] and method == "GET":
                return self.reply(200, record(path))
            if rest == ["files"] and method == "GET":
                names = sorted(os.listdir(full))
                return self.reply(200, {"data": [record(path + "/" + n) for n in names]})
            if len(rest) == 2 and rest[0] == "files" and method == "PUT":
                target = path + "/" + rest[1]
                if os.path.exists(local(target)) and query.get("overwrite") == ["false"]:
                    return self.error(409, "resource_already_exists", "The resource already exists.")
                with open(local(target), "wb") as f:
                    f.write(body)
                r = record(target)
                return self.reply(201, {"id": r["id"], "name": r["name"], "source": r["source"]})
            if rest == ["content"] and method == "GET" and os.path.isfile(full):
                with open(full, "rb") as f:
                    return self.reply(200, f.read(), "application/octet-stream")
            if rest == [] and method == "POST":
                os.mkdir(local(path + "/" + data["name"]))
                return self.reply(201, record(path + "/" + data["name"]))
            if rest == [] and method == "PUT":
                if "description" in data:
                    DESCRIPTIONS[parts[0]] = data["description"]
                if "name" in data:
                    target = (os.path.dirname(path) + "/" + data["name"]).strip("/")
                    os.rename(full, local(target))
                    moved(path, target)
                    path = target
                return self.reply(200, record(path))
            if rest == [] and method in ("COPY", "MOVE"):
                target = (id_path(data["destination"]) + "/" + os.path.basename(path)).strip("/")
                (shutil.copy2 if method == "COPY" else shutil.move)(full, local(target))
                if method == "MOVE":
                    moved(path, target)
                return self.reply(201, record(target))
            if rest == [] and method == "DELETE":
                shutil.rmtree(full) if os.path.isdir(full) else os.remove(full)
                return self.reply(204)
            if rest == ["comments"] and method == "POST":
                c = {"id": "comment.%d" % sum(map(len, COMMENTS.values())), "from": {"id": "user.1", "name": "Stand-in User"},
                     "message": data["message"], "created_time": iso(time.time())}
                COMMENTS.setdefault(parts[0], []).append(c)
                return self.reply(201, c)
            if rest == ["comments"] and method == "GET":
                return self.reply(200, {"data": COMMENTS.get(parts[0], [])})
            return self.error(400, "request_url_invalid", method + " " + url.path)
        except (KeyError, ValueError, OSError) as e:
            return self.error(400, "request_parameter_invalid", str(e))

    def do_GET(self):
        self.handle_any("GET")

    def do_POST(self):
        self.handle_any("POST")

    def do_PUT(self):
        self.handle_any("PUT")

    def do_DELETE(self):
        self.handle_any("DELETE")

    def do_COPY(self):
        self.handle_any("COPY")

    def do_MOVE(self):
        self.handle_any("MOVE")


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

#!/usr/bin/env python3
"""Stand-in for the file-sync cloud's JSON API v2 (api and content hosts on one port), for
044's TElDropboxDataStorage pointed at it by ServiceURL. Files live under a local folder;
every call needs "Authorization: Bearer <token>".

    python3 fileapi.py PORT ROOT TOKEN
"""
import hashlib, http.server, json, os, sys, time

PORT, ROOT, TOKEN = int(sys.argv[1]), sys.argv[2], sys.argv[3]


def local(path):
    path = "/" + path.strip("/") if path else ""
    full = os.path.normpath(os.path.join(ROOT, path.lstrip("/")))
    if not full.startswith(os.path.normpath(ROOT)):
        raise ValueError(path)
    return full


def iso(t):
    return time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime(t))


def metadata(path):
    full = local(path)
    name = os.path.basename(full) if path.strip("/") else ""
    display = "/" + path.strip("/")
    if os.path.isdir(full):
        return {".tag": "folder", "name": name, "path_lower": display.lower(), "path_display": display, "id": "id:" + hashlib.sha1(display.lower().encode()).hexdigest()[:16]}
    st = os.stat(full)
    with open(full, "rb") as f:
        digest = hashlib.sha256(f.read()).hexdigest()
    return {".tag": "file", "name": name, "path_lower": display.lower(), "path_display": display,
            "id": "id:" + hashlib.sha1(display.lower().encode()).hexdigest()[:16],
            "client_modified": iso(st.st_mtime), "server_modified": iso(st.st_mtime),
            "rev": digest[:16], "size": st.st_size, "content_hash": digest}


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, code, body=b"", ctype="application/json", headers=()):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in headers:
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(body)

    def error(self, code, tag):
        self.reply(code, {"error_summary": tag + "/", "error": {".tag": tag}})

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.headers.get("Authorization") != "Bearer " + TOKEN:
            return self.error(401, "invalid_access_token")
        arg = json.loads(self.headers.get("Dropbox-API-Arg") or (body.decode() if body and self.headers.get("Content-Type", "").startswith("application/json") else "{}") or "{}")
        op = self.path
        try:
            if op == "/2/users/get_space_usage":
                used = sum(os.path.getsize(os.path.join(d, f)) for d, _, fs in os.walk(ROOT) for f in fs)
                return self.reply(200, {"used": used, "allocation": {".tag": "individual", "allocated": 1 << 30}})
            if op == "/2/files/upload":
                full = local(arg["path"])
                mode = arg.get("mode", "add")
                mode = mode.get(".tag") if isinstance(mode, dict) else mode
                if os.path.exists(full) and mode == "add":
                    return self.error(409, "path")
                os.makedirs(os.path.dirname(full), exist_ok=True)
                with open(full, "wb") as f:
                    f.write(body)
                return self.reply(200, metadata(arg["path"]))
            if op == "/2/files/download":
                full = local(arg["path"])
                if not os.path.isfile(full):
                    return self.error(409, "path")
                with open(full, "rb") as f:
                    data = f.read()
                return self.reply(200, data, "application/octet-stream", [("Dropbox-API-Result", json.dumps(metadata(arg["path"])))])
            if op == "/2/files/get_metadata":
                if not os.path.exists(local(arg["path"])):
                    return self.error(409, "path")
                return self.reply(200, metadata(arg["path"]))
            if op == "/2/files/list_folder":
                full = local(arg.get("path", ""))
                if not os.path.isdir(full):
                    return self.error(409, "path")
                base = "/" + arg.get("path", "").strip("/")
                entries = [metadata(base.rstrip("/") + "/" + n) for n in sorted(os.listdir(full))]
                return self.reply(200, {"entries": entries, "cursor": "", "has_more": False})
            if op == "/2/files/create_folder_v2":
                os.makedirs(local(arg["path"]))
                return self.reply(200, {"metadata": metadata(arg["path"])})
            return self.error(400, "unknown_endpoint " + op)
        except (KeyError, ValueError, OSError):
            return self.error(409, "path")


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

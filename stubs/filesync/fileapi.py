#!/usr/bin/env python3
"""Stand-in for the file-sync cloud's JSON API v2 (api and content hosts on one port), for
044's TElDropboxDataStorage pointed at it by ServiceURL. Files live under a local folder;
every call needs "Authorization: Bearer <token>". Revisions (content and metadata by rev), deleted
paths, shared folders, their invitees and shared links are kept in memory while it runs;
batch and forced-async jobs finish at once and report "complete" when checked.

    python3 fileapi.py PORT ROOT TOKEN
"""
import hashlib, http.server, json, os, shutil, sys, time

PORT, ROOT, TOKEN = int(sys.argv[1]), sys.argv[2], sys.argv[3]
OWNER = "dbid:" + hashlib.sha1(TOKEN.encode()).hexdigest()[:20]
REVS, REVMETA, DELETED, JOBS, SHARES, LINKS = {}, {}, {}, {}, {}, {}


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
        data = f.read()
    digest = hashlib.sha256(data).hexdigest()
    REVS[digest[:16]] = data
    REVMETA[digest[:16]] = {".tag": "file", "name": name, "path_lower": display.lower(), "path_display": display,
            "id": "id:" + hashlib.sha1(display.lower().encode()).hexdigest()[:16],
            "client_modified": iso(st.st_mtime), "server_modified": iso(st.st_mtime),
            "rev": digest[:16], "size": st.st_size, "content_hash": digest}
    return REVMETA[digest[:16]]


def job(result):
    JOBS[str(len(JOBS) + 1)] = result
    return {".tag": "async_job_id", "async_job_id": str(len(JOBS))}


def transfer(arg, move):
    src, dst = local(arg["from_path"]), local(arg["to_path"])
    if not os.path.exists(src) or os.path.exists(dst):
        raise ValueError(arg["to_path"])
    os.makedirs(os.path.dirname(dst), exist_ok=True)
    if move:
        shutil.move(src, dst)
    elif os.path.isdir(src):
        shutil.copytree(src, dst)
    else:
        shutil.copyfile(src, dst)
    return metadata(arg["to_path"])


def member(level, who):
    return {"access_type": {".tag": level}, "permissions": [], "is_inherited": False, **who}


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
                rev = arg["path"][4:] if arg["path"].startswith("rev:") else None
                if rev is not None:
                    if rev not in REVS:
                        return self.error(409, "path")
                    return self.reply(200, REVS[rev], "application/octet-stream", [("Dropbox-API-Result", json.dumps(REVMETA[rev]))])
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
            if op in ("/2/files/copy", "/2/files/move"):
                return self.reply(200, transfer(arg, op.endswith("move")))
            if op == "/2/files/copy_batch":
                return self.reply(200, job({"entries": [transfer(e, False) for e in arg["entries"]]}))
            if op in ("/2/files/copy_batch/check", "/2/sharing/check_share_job_status"):
                return self.reply(200, {".tag": "complete", **JOBS[arg["async_job_id"]]})
            if op == "/2/files/delete":
                meta = metadata(arg["path"])
                full = local(arg["path"])
                shutil.rmtree(full) if os.path.isdir(full) else os.remove(full)
                if meta[".tag"] == "file":
                    DELETED[meta["path_lower"]] = {".tag": "deleted", "name": meta["name"], "path_lower": meta["path_lower"], "path_display": meta["path_display"]}
                return self.reply(200, meta)
            if op == "/2/files/restore":
                full = local(arg["path"])
                os.makedirs(os.path.dirname(full), exist_ok=True)
                with open(full, "wb") as f:
                    f.write(REVS[arg["rev"].replace("rev:", "")])
                DELETED.pop(metadata(arg["path"])["path_lower"], None)
                return self.reply(200, metadata(arg["path"]))
            if op == "/2/files/search":
                base, query = "/" + arg.get("path", "").strip("/"), arg["query"].lower()
                if arg.get("mode") == "deleted_filename":
                    found = [m for p, m in sorted(DELETED.items()) if p.startswith(base.lower().rstrip("/") + "/") and query in m["name"].lower()]
                else:
                    found = [metadata(os.path.relpath(os.path.join(d, n), ROOT)) for d, ds, fs in os.walk(local(base)) for n in sorted(ds + fs) if query in n.lower()]
                start, count = arg.get("start", 0), arg.get("max_results", 100)
                page = found[start:start + count]
                return self.reply(200, {"matches": [{"metadata": m} for m in page], "more": start + count < len(found), "start": start + len(page)})
            if op == "/2/files/create_folder":
                os.makedirs(local(arg["path"]))
                return self.reply(200, metadata(arg["path"]))
            if op == "/2/sharing/share_folder":
                meta = metadata(arg["path"])
                if meta[".tag"] != "folder" or any(v["path_lower"] == meta["path_lower"] for v in SHARES.values()):
                    return self.error(409, "bad_path")
                done = {"shared_folder_id": str(1000 + len(SHARES)), "name": meta["name"], "path_lower": meta["path_lower"]}
                SHARES[done["shared_folder_id"]] = dict(done, invitees={})
                return self.reply(200, job(done) if arg.get("force_async") else {".tag": "complete", **done})
            if op == "/2/sharing/add_folder_member":
                share = SHARES[arg["shared_folder_id"]]
                for m in arg["members"]:
                    share["invitees"][m["member"].get("email") or m["member"]["dropbox_id"]] = m.get("access_level", {}).get(".tag", "viewer")
                return self.reply(200, b"null")
            if op == "/2/sharing/list_folder_members":
                share = SHARES[arg["shared_folder_id"]]
                return self.reply(200, {"users": [member("owner", {"user": {"account_id": OWNER, "same_team": False}})], "groups": [],
                                        "invitees": [member(level, {"invitee": {".tag": "email", "email": who}}) for who, level in share["invitees"].items()]})
            if op == "/2/sharing/create_shared_link_with_settings":
                meta, settings = metadata(arg["path"]), arg.get("settings", {})
                if meta["path_lower"] in LINKS:
                    return self.error(409, "shared_link_already_exists")
                visibility = settings.get("requested_visibility", "public")
                if visibility == "password" and not settings.get("link_password"):
                    return self.error(409, "settings_error")
                link = {".tag": meta[".tag"], "url": "http://%s/s/%s/%s" % (self.headers["Host"], meta["id"][3:], meta["name"]), "name": meta["name"], "id": meta["id"],
                        "path_lower": meta["path_lower"], "link_permissions": {"can_revoke": True, "resolved_visibility": {".tag": visibility}, "requested_visibility": {".tag": visibility}}}
                if settings.get("expires"):
                    link["expires"] = settings["expires"]
                LINKS[meta["path_lower"]] = link
                return self.reply(200, link)
            return self.error(400, "unknown_endpoint " + op)
        except (KeyError, ValueError, OSError):
            return self.error(409, "path")


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

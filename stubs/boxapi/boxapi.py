#!/usr/bin/env python3
"""Stand-in for the REST cloud store's API v2.0 (api, upload and OAuth token hosts on one port), for
044's TElBoxDataStorage pointed at it by ServiceURL. Files and folders are kept in memory. The token
endpoint takes the refresh token given on the command line (and then the one it hands out) and
issues a bearer token that every API call needs. Calls served: token refresh; users/me; folder
get, items, create, delete (recursive), trash, restore, purge; file upload, new version, get,
content (with Range), delete, trash, restore, purge; trash listing; file and folder update (name,
shared link). Sharing and accounts, kept in memory too: folder collaborations, file comments and
replies, users (with e-mail aliases), groups and group memberships: create, get, update, delete,
list. If-Match is checked against the item's etag.

    python3 boxapi.py PORT REFRESH_TOKEN
"""
import hashlib, http.server, json, re, secrets, sys, time, urllib.parse

PORT, REFRESH = int(sys.argv[1]), [sys.argv[2]]
ACCESS = [None]
ITEMS = {"0": {"type": "folder", "id": "0", "name": "All Files", "parent": None, "etag": 0, "trashed": False}}
NEXT = [100]
ME = {"id": "11", "name": "Test User", "login": "user@example.org", "role": "admin", "status": "active"}
# users, groups, group_memberships, collaborations, comments and e-mail aliases, by id
TABLES = {"users": {"11": ME}, "groups": {}, "group_memberships": {}, "collaborations": {}, "comments": {}, "email_aliases": {}}
EDITABLE = {"users": ("name", "role", "status"), "groups": ("name",), "group_memberships": ("role",),
            "collaborations": ("role", "status"), "comments": ("message",)}


def children(fid, trashed=False):
    return [i for i in ITEMS.values() if i["parent"] == fid and i["trashed"] == trashed]


def visible(item):
    """An item counts as trashed when it or a folder above it is."""
    while item is not None:
        if item["trashed"]:
            return False
        item = ITEMS.get(item["parent"])
    return True


def info(item):
    parent = ITEMS.get(item["parent"])
    out = {"type": item["type"], "id": item["id"], "sequence_id": str(item["etag"]), "etag": str(item["etag"]),
           "name": item["name"], "item_status": "trashed" if item["trashed"] else "active", "shared_link": item.get("link"),
           "parent": None if parent is None else {"type": "folder", "id": parent["id"], "name": parent["name"]}}
    if item["type"] == "file":
        out.update(size=len(item["data"]), sha1=hashlib.sha1(item["data"]).hexdigest(),
                   comment_count=sum(c["file"] == item["id"] for c in TABLES["comments"].values()))
    else:
        out.update(size=sum(len(i.get("data", b"")) for i in children(item["id"])), sync_state="not_synced")
    return out


def now():
    return time.strftime("%Y-%m-%dT%H:%M:%S+00:00", time.gmtime())


def render(kind, rec):
    """The JSON of a user, group, membership, collaboration, comment or alias record."""
    user = lambda u: {"type": "user", "id": u["id"], "name": u["name"], "login": u["login"]}
    group = lambda g: {"type": "group", "id": g["id"], "name": g["name"]}
    if kind == "users":
        used = sum(len(i.get("data", b"")) for i in ITEMS.values()) if rec is ME else 0
        return dict(user(rec), role=rec["role"], status=rec["status"], space_amount=10 ** 10, space_used=used)
    if kind == "groups":
        return group(rec)
    if kind == "email_aliases":
        return {"type": "email_alias", "id": rec["id"], "email": rec["email"], "is_confirmed": True}
    out = {"id": rec["id"], "created_at": rec["created_at"], "modified_at": rec["created_at"], "created_by": user(ME)}
    if kind == "group_memberships":
        return dict(out, type="group_membership", role=rec["role"], user=user(TABLES["users"][rec["user"]]),
                    group=group(TABLES["groups"][rec["group"]]))
    if kind == "collaborations":
        folder = ITEMS[rec["folder"]]
        who = TABLES[rec["to"][0]][rec["to"][1]]
        return dict(out, type="collaboration", role=rec["role"], status=rec["status"], expires_at=None,
                    acknowledged_at=rec["created_at"], item={"type": "folder", "id": folder["id"], "name": folder["name"]},
                    accessible_by=user(who) if rec["to"][0] == "users" else group(who))
    return dict(out, type="comment", message=rec["message"], tagged_message=rec["message"],
                is_reply_comment=rec["reply"], item={"type": "file", "id": rec["file"]})


class Failure(Exception):
    def __init__(self, status, code, message):
        self.status, self.code, self.message = status, code, message


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, status, body=None, ctype="application/json", headers=()):
        data = b"" if body is None else body if isinstance(body, bytes) else json.dumps(body).encode()
        self.send_response(status)
        for k, v in headers:
            self.send_header(k, v)
        if data:
            self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def item(self, kind, iid, trashed=False):
        item = ITEMS.get(iid)
        if item is None or item["type"] != kind or (visible(item) == trashed):
            raise Failure(404, "trashed" if item is not None and not trashed else "not_found", "Not Found")
        return item

    def check_etag(self, item):
        want = self.headers.get("If-Match")
        if want and want != str(item["etag"]):
            raise Failure(412, "precondition_failed", "The resource has been modified. Please retrieve the resource again and retry")

    def add(self, kind, parent, name, data=None):
        if not self.item("folder", parent) or any(i["name"] == name for i in children(parent)):
            raise Failure(409, "item_name_in_use", "Item with the same name already exists")
        NEXT[0] += 1
        item = {"type": kind, "id": str(NEXT[0]), "name": name, "parent": parent, "etag": 0, "trashed": False}
        if data is not None:
            item["data"] = data
        ITEMS[item["id"]] = item
        return item

    def dispatch(self, method):
        url = urllib.parse.urlsplit(self.path)
        query = dict(urllib.parse.parse_qsl(url.query))
        path = url.path
        if path == "/api/oauth2/token" and method == "POST":
            form = dict(urllib.parse.parse_qsl(self.body().decode()))
            if form.get("grant_type") != "refresh_token" or form.get("refresh_token") != REFRESH[0]:
                return self.reply(400, {"error": "invalid_grant", "error_description": "Invalid refresh token"})
            ACCESS[0], REFRESH[0] = secrets.token_hex(16), secrets.token_hex(16)
            return self.reply(200, {"access_token": ACCESS[0], "expires_in": 3600, "refresh_token": REFRESH[0], "token_type": "bearer"})
        if ACCESS[0] is None or self.headers.get("Authorization") != "Bearer " + ACCESS[0]:
            return self.reply(401, headers=[("WWW-Authenticate", 'Bearer realm="Service", error="invalid_token"')])
        m = re.fullmatch(r"/2\.0/(users|groups|group_memberships|collaborations|comments)(?:/([^/]+))?"
                         r"(?:/(memberships|email_aliases)(?:/([^/]+))?)?", path)
        if m:
            return self.shared(method, *m.groups())
        m = re.fullmatch(r"/2\.0/(files|folders)/([^/]+)/(comments|collaborations)", path)
        if m and method == "GET":
            kind, iid, sub = m.groups()
            owner = self.item(kind[:-1], iid)["id"]
            key = "file" if sub == "comments" else "folder"
            # each reply right after the comment it answers
            rows = sorted((r for r in TABLES[sub].values() if r[key] == owner), key=lambda r: (int(r.get("reply_to") or r["id"]), int(r["id"])))
            return self.page(rows, query, sub)
        m = re.fullmatch(r"(/api)?/2\.0/(files|folders)(?:/(?!content$)([^/]+))?(?:/(content|items|trash))?", path)
        if not m:
            raise Failure(404, "not_found", "Not Found")
        upload, kind, iid, sub = m.groups()
        kind = {"files": "file", "folders": "folder"}[kind]
        if upload and kind == "file" and sub == "content" and method == "POST":
            fields, data = self.multipart()
            if iid is None:
                item = self.add("file", fields.get("parent_id", ""), fields.get("filename", ""), data)
            else:
                item = self.item("file", iid)
                self.check_etag(item)
                item["data"], item["etag"] = data, item["etag"] + 1
            return self.reply(201, {"total_count": 1, "entries": [info(item)]})
        if kind == "folder" and iid == "trash" and sub == "items" and method == "GET":
            entries = [i for i in ITEMS.values() if i["trashed"]]
            return self.page(entries, query)
        if kind == "folder" and iid is None and method == "POST":
            req = json.loads(self.body() or b"{}")
            return self.reply(201, info(self.add("folder", (req.get("parent") or {}).get("id", ""), req.get("name", ""))))
        if iid is None:
            raise Failure(405, "method_not_allowed", "Method Not Allowed")
        if sub == "trash":
            item = self.item(kind, iid, trashed=True)
            if method == "GET":
                return self.reply(200, info(item))
            if method == "DELETE":
                for i in [i for i in ITEMS.values() if not visible(i) and self.under(i, item)]:
                    del ITEMS[i["id"]]
                for table, key in (("comments", "file"), ("collaborations", "folder")):
                    TABLES[table] = {k: r for k, r in TABLES[table].items() if r[key] in ITEMS}
                return self.reply(204)
        if sub == "items" and method == "GET":
            return self.page(children(self.item("folder", iid)["id"]), query)
        if sub == "content" and method == "GET" and kind == "file":
            item = self.item("file", iid)
            self.check_etag(item)
            data, rng = item["data"], re.fullmatch(r"bytes=(\d+)-(\d*)", self.headers.get("Range", ""))
            if rng:
                first = int(rng.group(1))
                last = int(rng.group(2)) if rng.group(2) else len(data) - 1
                return self.reply(206, data[first:last + 1], "application/octet-stream",
                                  [("Content-Range", "bytes %d-%d/%d" % (first, min(last, len(data) - 1), len(data)))])
            return self.reply(200, data, "application/octet-stream")
        if sub is None and method == "GET":
            return self.reply(200, info(self.item(kind, iid)))
        if sub is None and method == "DELETE":
            item = self.item(kind, iid)
            self.check_etag(item)
            if kind == "folder" and children(iid) and query.get("recursive") != "true":
                raise Failure(400, "folder_not_empty", "Cannot delete - folder not empty")
            item["trashed"] = True
            return self.reply(204)
        if sub is None and method == "PUT":
            item = self.item(kind, iid)
            self.check_etag(item)
            req = json.loads(self.body() or b"{}")
            if req.get("name", item["name"]) != item["name"] and any(i["name"] == req["name"] for i in children(item["parent"])):
                raise Failure(409, "item_name_in_use", "Item with the same name already exists")
            item["name"] = req.get("name", item["name"])
            if "shared_link" in req:
                self.share(item, req["shared_link"])
            item["etag"] += 1
            return self.reply(200, info(item))
        if sub is None and method == "POST":
            item = self.item(kind, iid, trashed=True)
            req = json.loads(self.body() or b"{}")
            parent = (req.get("parent") or {}).get("id") or item["parent"]
            name = req.get("name") or item["name"]
            self.item("folder", parent)
            if any(i["name"] == name for i in children(parent)):
                raise Failure(409, "item_name_in_use", "Item with the same name already exists")
            item.update(parent=parent, name=name, trashed=False, etag=item["etag"] + 1)
            return self.reply(201, info(item))
        raise Failure(405, "method_not_allowed", "Method Not Allowed")

    def share(self, item, link):
        """Sets (a link object) or drops (null) the item's shared link; a set link keeps its URL."""
        if link is None:
            item.pop("link", None)
            return
        if link.get("access", "open") not in ("open", "company", "collaborators"):
            raise Failure(400, "bad_request", "Invalid access level")
        token = item.get("link", {}).get("url", "/s/" + secrets.token_hex(8)).rsplit("/", 1)[1]
        base = "http://%s:%d" % self.server.server_address
        item["link"] = {"url": base + "/s/" + token, "download_url": base + "/shared/static/" + token,
                        "vanity_url": None, "is_password_enabled": bool(link.get("password")), "unshared_at": link.get("unshared_at"),
                        "download_count": 0, "preview_count": 0, "access": link.get("access", "open"),
                        "permissions": {"can_download": (link.get("permissions") or {}).get("can_download", True), "can_preview": True}}

    def record(self, table, rid):
        rec = TABLES[table].get("11" if table == "users" and rid == "me" else rid)
        if rec is None:
            raise Failure(404, "not_found", "Not Found")
        return rec

    def shared(self, method, table, rid, sub, subid):
        """Users, groups, memberships, collaborations, comments; a user's memberships and aliases."""
        query = dict(urllib.parse.parse_qsl(urllib.parse.urlsplit(self.path).query))
        if sub is not None:
            owner = self.record(table, rid)["id"]
            if sub == "memberships" and method == "GET":
                key = "user" if table == "users" else "group"
                return self.page([r for r in TABLES["group_memberships"].values() if r[key] == owner], query, "group_memberships")
            if sub != "email_aliases" or table != "users":
                raise Failure(404, "not_found", "Not Found")
            if method == "GET" and subid is None:
                return self.page([r for r in TABLES["email_aliases"].values() if r["user"] == owner], query, "email_aliases")
            if method == "POST" and subid is None:
                email = json.loads(self.body() or b"{}").get("email", "")
                if "@" not in email or any(r["email"] == email for r in TABLES["email_aliases"].values()):
                    raise Failure(400, "invalid_email", "Invalid or used e-mail address")
                return self.reply(201, render(sub, self.insert(sub, user=owner, email=email)))
            if method == "DELETE" and subid is not None and self.record(sub, subid)["user"] == owner:
                del TABLES[sub][subid]
                return self.reply(204)
            raise Failure(405, "method_not_allowed", "Method Not Allowed")
        if rid is None and method == "GET":
            return self.page(list(TABLES[table].values()), query, table)
        if rid is None and method == "POST":
            return self.reply(201, render(table, self.create(table, json.loads(self.body() or b"{}"))))
        if rid is None:
            raise Failure(405, "method_not_allowed", "Method Not Allowed")
        rec = self.record(table, rid)
        if method == "GET":
            return self.reply(200, render(table, rec))
        if method == "PUT":
            req = json.loads(self.body() or b"{}")
            rec.update({k: v for k, v in req.items() if k in EDITABLE[table]})
            return self.reply(200, render(table, rec))
        if method == "DELETE":
            if rec is ME:
                raise Failure(403, "access_denied_insufficient_permissions", "Access denied")
            del TABLES[table][rec["id"]]
            # what names the deleted record goes with it
            for name, rows in TABLES.items():
                for other in [r for r in rows.values() if rec["id"] in (r.get("user"), r.get("group"), r.get("reply_to"))
                              or r.get("to") == (table, rec["id"])]:
                    del rows[other["id"]]
            return self.reply(204)
        raise Failure(405, "method_not_allowed", "Method Not Allowed")

    def insert(self, table, **rec):
        NEXT[0] += 1
        rec.update(id=str(NEXT[0]), created_at=now())
        TABLES[table][rec["id"]] = rec
        return rec

    def create(self, table, req):
        if table == "users":
            if not req.get("login") or not req.get("name"):
                raise Failure(400, "bad_request", "login and name are required")
            if any(u["login"] == req["login"] for u in TABLES["users"].values()):
                raise Failure(409, "user_login_already_used", "User with the specified login already exists")
            return self.insert(table, login=req["login"], name=req["name"], role="user", status="active")
        if table == "groups":
            if not req.get("name") or any(g["name"] == req["name"] for g in TABLES["groups"].values()):
                raise Failure(409, "conflict", "A group with this name already exists")
            return self.insert(table, name=req["name"])
        if table == "group_memberships":
            user = self.record("users", (req.get("user") or {}).get("id"))["id"]
            group = self.record("groups", (req.get("group") or {}).get("id"))["id"]
            if any(m["user"] == user and m["group"] == group for m in TABLES[table].values()):
                raise Failure(409, "conflict", "User is already a member of the group")
            return self.insert(table, user=user, group=group, role=req.get("role", "member"))
        target = req.get("item") or {}
        if table == "comments":
            if target.get("type") == "comment":
                original = self.record("comments", target.get("id"))
                return self.insert(table, file=original["file"], reply=True, reply_to=original["id"], message=req.get("message", ""))
            return self.insert(table, file=self.item("file", target.get("id"))["id"], reply=False, message=req.get("message", ""))
        folder = self.item("folder", target.get("id"))["id"]
        who = req.get("accessible_by") or {}
        if who.get("type") == "group":
            to = ("groups", self.record("groups", who.get("id"))["id"])
        else:
            users = [u for u in TABLES["users"].values() if u["id"] == who.get("id") or u["login"] == who.get("login")]
            if not users:
                raise Failure(404, "not_found", "User not found")
            to = ("users", users[0]["id"])
        if req.get("role") not in ("editor", "viewer", "previewer", "uploader", "previewer uploader", "viewer uploader", "co-owner"):
            raise Failure(400, "bad_request", "Invalid collaboration role")
        if any(c["folder"] == folder and c["to"] == to for c in TABLES[table].values()):
            raise Failure(400, "user_already_collaborator", "User is already a collaborator")
        return self.insert(table, folder=folder, to=to, role=req["role"], status="accepted")

    def under(self, item, top):
        while item is not None:
            if item is top:
                return True
            item = ITEMS.get(item["parent"])
        return False

    def page(self, entries, query, table=None):
        offset, limit = int(query.get("offset", 0)), int(query.get("limit", 100))
        show = info if table is None else lambda r: render(table, r)
        return self.reply(200, {"total_count": len(entries), "entries": [show(i) for i in entries[offset:offset + limit]],
                                "offset": offset, "limit": limit})

    def multipart(self):
        boundary = re.search(r"boundary=(\S+)", self.headers.get("Content-Type", "")).group(1).encode()
        fields, data = {}, b""
        for part in self.body().split(b"--" + boundary)[1:-1]:
            head, _, value = part[2:-2].partition(b"\r\n\r\n")
            name = re.search(rb'name="([^"]*)"', head).group(1).decode()
            if b"filename=" in head:
                data = value
            else:
                fields[name] = value.decode()
        return fields, data

    def handle_method(self, method):
        try:
            self.dispatch(method)
        except Failure as f:
            self.reply(f.status, {"type": "error", "status": f.status, "code": f.code, "message": f.message,
                                  "request_id": secrets.token_hex(6)})

    def do_GET(self):
        self.handle_method("GET")

    def do_POST(self):
        self.handle_method("POST")

    def do_DELETE(self):
        self.handle_method("DELETE")

    def do_PUT(self):
        self.handle_method("PUT")


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

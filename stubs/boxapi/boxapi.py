#!/usr/bin/env python3
"""Stand-in for the REST cloud store's API v2.0 (api, upload and OAuth token hosts on one port), for
044's TElBoxDataStorage pointed at it by ServiceURL. Files and folders are kept in memory. The token
endpoint takes the refresh token given on the command line (and then the one it hands out) and
issues a bearer token that every API call needs. Calls served: token refresh; users/me; folder
get, items, create, delete (recursive), trash, restore, purge; file upload, new version, get,
content (with Range), delete, trash, restore, purge; trash listing. If-Match is checked against
the item's etag.

    python3 boxapi.py PORT REFRESH_TOKEN
"""
import hashlib, http.server, json, re, secrets, sys, urllib.parse

PORT, REFRESH = int(sys.argv[1]), [sys.argv[2]]
ACCESS = [None]
ITEMS = {"0": {"type": "folder", "id": "0", "name": "All Files", "parent": None, "etag": 0, "trashed": False}}
NEXT = [100]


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
           "name": item["name"], "item_status": "trashed" if item["trashed"] else "active", "shared_link": None,
           "parent": None if parent is None else {"type": "folder", "id": parent["id"], "name": parent["name"]}}
    if item["type"] == "file":
        out.update(size=len(item["data"]), sha1=hashlib.sha1(item["data"]).hexdigest(), comment_count=0)
    else:
        out.update(size=sum(len(i.get("data", b"")) for i in children(item["id"])), sync_state="not_synced")
    return out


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
        m = re.fullmatch(r"(/api)?/2\.0/(files|folders|users)(?:/(?!content$)([^/]+))?(?:/(content|items|trash))?", path)
        if not m:
            raise Failure(404, "not_found", "Not Found")
        upload, kind, iid, sub = m.groups()
        kind = {"files": "file", "folders": "folder", "users": "user"}[kind]
        if kind == "user" and iid == "me" and method == "GET":
            return self.reply(200, {"type": "user", "id": "11", "name": "Test User", "login": "user@example.org",
                                    "role": "admin", "status": "active", "space_amount": 10 ** 10,
                                    "space_used": sum(len(i.get("data", b"")) for i in ITEMS.values())})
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

    def under(self, item, top):
        while item is not None:
            if item is top:
                return True
            item = ITEMS.get(item["parent"])
        return False

    def page(self, entries, query):
        offset, limit = int(query.get("offset", 0)), int(query.get("limit", 100))
        return self.reply(200, {"total_count": len(entries), "entries": [info(i) for i in entries[offset:offset + limit]],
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


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

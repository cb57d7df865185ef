#!/usr/bin/env python3
"""Stand-in for the document-list feed API, version 3 (docs.google.com/feeds), for 044's
TElGoogleDataStorage pointed at it by ServiceURL. Serves the Atom calls that store makes: an entry
(GET .../private/full/RESID), a folder's contents feed (GET .../RESID/contents with title,
title-exact, showfolders, showdeleted, max-results, start-index; "next" links), upload of a new file
into a folder (POST multipart/related: Atom entry + data), adding an entry to a folder and copying
(POST an Atom entry with <id> to a contents feed / to the default feed), content replacement (PUT
the edit-media link, If-Match), trash or delete (DELETE the edit link, ?delete=true), removal from a
folder (DELETE .../FOLDER/contents/RESID), and the content (GET /feeds/download/RESID). Entries live
in memory; every call needs "Authorization: Bearer <token>".

    python3 feedapi.py TOKEN [FOLDER ...]   (the named folders exist in the root at the start;
                                              prints the port it listens on, on 127.0.0.1)
"""
import hashlib, http.server, re, sys, time, urllib.parse, uuid
from xml.sax.saxutils import escape, quoteattr
import xml.etree.ElementTree as ET

TOKEN = sys.argv[1]
ATOM, GD = "http://www.w3.org/2005/Atom", "http://schemas.google.com/g/2005"
FULL = "/feeds/default/private/full/"
now = lambda: time.strftime("%Y-%m-%dT%H:%M:%S.000Z", time.gmtime())
entries = {}


def new_entry(kind, title, parents, content=b"", ctype="application/octet-stream"):
    rid = "%s:%s" % (kind, uuid.uuid4().hex[:12]) if kind != "root" else "folder:root"
    entries[rid] = {"rid": rid, "kind": "folder" if kind == "root" else kind, "title": title, "parents": list(parents),
                    "content": content, "ctype": ctype, "trashed": False, "published": now(), "updated": now(), "version": 1}
    return entries[rid]


new_entry("root", "My Drive", [])
for name in sys.argv[2:]:
    new_entry("folder", name, ["folder:root"])


def etag(e):
    return '"%s"' % hashlib.sha1(("%s/%d" % (e["rid"], e["version"])).encode()).hexdigest()[:16]


def entry_xml(e, host):
    base = "http://%s" % host
    q = lambda rid: urllib.parse.quote(rid, safe="")
    out = ['<entry xmlns="%s" xmlns:gd="%s" xmlns:docs="http://schemas.google.com/docs/2007" gd:etag=%s>' % (ATOM, GD, quoteattr(etag(e))),
           "<id>https://docs.google.com/feeds/id/%s</id>" % q(e["rid"]),
           "<published>%s</published><updated>%s</updated>" % (e["published"], e["updated"]),
           '<category scheme="http://schemas.google.com/g/2005#kind" term="http://schemas.google.com/docs/2007#%s" label="%s"/>' % (e["kind"], e["kind"])]
    if e["trashed"]:
        out.append('<category scheme="http://schemas.google.com/g/2005/labels" term="http://schemas.google.com/g/2005/labels#trashed" label="trashed"/>')
    out.append("<title>%s</title>" % escape(e["title"]))
    if e["kind"] == "folder":
        out.append('<content type="application/atom+xml;type=feed" src="%s%s%s/contents"/>' % (base, FULL, q(e["rid"])))
    else:
        out.append('<content type=%s src="%s/feeds/download/%s"/>' % (quoteattr(e["ctype"]), base, q(e["rid"])))
        out.append('<link rel="edit-media" type=%s href="%s/feeds/default/media/%s"/>' % (quoteattr(e["ctype"]), base, q(e["rid"])))
    for p in e["parents"]:
        out.append('<link rel="http://schemas.google.com/docs/2007#parent" type="application/atom+xml" href="%s%s%s" title=%s/>'
                   % (base, FULL, q(p), quoteattr(entries[p]["title"])))
    for rel in ("self", "edit"):
        out.append('<link rel="%s" type="application/atom+xml" href="%s%s%s"/>' % (rel, base, FULL, q(e["rid"])))
    out.append("<author><name>Owner</name><email>owner@example.org</email></author>")
    out.append("<gd:resourceId>%s</gd:resourceId>" % e["rid"])
    out.append("<gd:lastModifiedBy><name>Owner</name><email>owner@example.org</email></gd:lastModifiedBy>")
    out.append("<gd:quotaBytesUsed>%d</gd:quotaBytesUsed>" % len(e["content"]))
    out.append('<docs:writersCanInvite value="true"/></entry>')
    return "".join(out)


class Failure(Exception):
    def __init__(self, code, message):
        self.code, self.message = code, message


def get(rid):
    if rid not in entries:
        raise Failure(404, "Document not found: " + rid)
    return entries[rid]


def source_id(body):
    root = ET.fromstring(body)
    rid = urllib.parse.unquote(root.findtext("{%s}id" % ATOM, "").rsplit("/", 1)[-1])
    return get(rid) if rid else None, root.findtext("{%s}title" % ATOM)


def multipart(body, ctype):
    boundary = re.search(r'boundary="?([^";]+)', ctype).group(1).encode()
    parts = [p for p in body.split(b"--" + boundary) if p.strip() not in (b"", b"--")]
    out = []
    for p in parts:
        head, _, data = p.lstrip(b"\r\n").partition(b"\r\n\r\n")
        ct = re.search(rb"Content-Type: *([^\r\n]+)", head)
        out.append((ct.group(1).decode() if ct else "", data[:-2] if data.endswith(b"\r\n") else data))
    return out


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, code, body=b"", ctype="application/atom+xml"):
        if isinstance(body, str):
            body = ('<?xml version="1.0" encoding="UTF-8"?>' + body).encode()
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
                raise Failure(401, "Token invalid")
            url = urllib.parse.urlsplit(self.path)
            self.dispatch(method, url.path, dict(urllib.parse.parse_qsl(url.query)), body)
        except Failure as e:
            self.reply(e.code, e.message.encode(), "text/plain")

    def check_etag(self, e):
        want = self.headers.get("If-Match")
        if want and want != "*" and want != etag(e):
            raise Failure(412, "Precondition failed: the entry has changed")

    def changed(self, e):
        e["version"] += 1
        e["updated"] = now()

    def dispatch(self, method, path, query, body):
        host = self.headers.get("Host")
        m = re.fullmatch(r"/feeds/(download|default/media|default/private/full)(?:/([^/]+))?(?:/(contents))?(?:/-/[^/]+)?(?:/([^/]+))?", path)
        if not m:
            raise Failure(404, "Not found")
        where, rid, contents, child = m.groups()
        rid = urllib.parse.unquote(rid) if rid else None
        if where == "download" and method == "GET":
            e = get(rid)
            return self.reply(200, e["content"], e["ctype"])
        if where == "default/media" and method == "PUT":
            e = get(rid)
            self.check_etag(e)
            e["content"], e["ctype"] = body, self.headers.get("Content-Type", e["ctype"])
            self.changed(e)
            return self.reply(200, entry_xml(e, host))
        if rid is None and method == "POST":
            src, title = source_id(body)
            copy = new_entry(src["kind"], title or src["title"], ["folder:root"], src["content"], src["ctype"])
            return self.reply(201, entry_xml(copy, host))
        if not contents:
            e = get(rid)
            if method == "GET":
                return self.reply(200, entry_xml(e, host))
            if method == "DELETE":
                self.check_etag(e)
                if query.get("delete") == "true":
                    del entries[rid]
                else:
                    e["trashed"] = True
                    self.changed(e)
                return self.reply(200)
            raise Failure(405, "Method not allowed")
        folder = get(rid)
        if folder["kind"] != "folder":
            raise Failure(400, "Not a folder: " + rid)
        if child and method == "DELETE":
            e = get(urllib.parse.unquote(child))
            if rid in e["parents"]:
                e["parents"].remove(rid)
                self.changed(e)
            return self.reply(200)
        if method == "GET":
            return self.feed(folder, query, host)
        if method == "POST" and self.headers.get("Content-Type", "").startswith("multipart/related"):
            parts = multipart(body, self.headers["Content-Type"])
            title = ET.fromstring(parts[0][1]).findtext("{%s}title" % ATOM) or "Untitled"
            e = new_entry("file", title, [rid], parts[1][1] if len(parts) > 1 else b"", parts[1][0] if len(parts) > 1 else "application/octet-stream")
            return self.reply(201, entry_xml(e, host))
        if method == "POST":
            e, _ = source_id(body)
            if rid not in e["parents"]:
                e["parents"].append(rid)
                self.changed(e)
            return self.reply(201, entry_xml(e, host))
        raise Failure(405, "Method not allowed")

    def feed(self, folder, query, host):
        title = query.get("title")
        found = [e for e in entries.values() if folder["rid"] in e["parents"]
                 and (query.get("showfolders") == "true" or e["kind"] != "folder")
                 and (query.get("showdeleted") == "true" or not e["trashed"])
                 and (not title or (e["title"] == title if query.get("title-exact") == "true" else title.lower() in e["title"].lower()))]
        start = int(query.get("start-index") or 1)
        size = int(query.get("max-results") or 100)
        out = ['<feed xmlns="%s" xmlns:gd="%s"><title>%s</title>' % (ATOM, GD, escape(folder["title"]))]
        if start - 1 + size < len(found):
            nq = dict(query, **{"start-index": str(start + size)})
            out.append('<link rel="next" type="application/atom+xml" href=%s/>'
                       % quoteattr("http://%s%s%s/contents?%s" % (host, FULL, urllib.parse.quote(folder["rid"], safe=""), urllib.parse.urlencode(nq))))
        out.extend(entry_xml(e, host) for e in found[start - 1:start - 1 + size])
        out.append("</feed>")
        self.reply(200, "".join(out))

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

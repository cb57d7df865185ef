#!/usr/bin/env python3
"""Stand-in for the cloud blob storage REST service (path-style, as its local emulator answers),
for 044's TElWinAzureDataStorage in dev mode. Keeps containers and blobs in memory and checks each
request's SharedKey signature against the account key. Calls: create/delete/HEAD container,
list blobs, PUT/GET/HEAD/DELETE blob. Usage: blobstore.py ACCOUNT BASE64KEY; prints the port."""
import base64, hashlib, hmac, sys, datetime
from email.utils import formatdate
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qsl, unquote
from xml.sax.saxutils import escape

ACCOUNT, KEY = sys.argv[1], base64.b64decode(sys.argv[2])
containers = {}  # name -> {blob name: (bytes, content type, {meta}, etag)}
counter = [0]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *a):
        pass

    def signed(self, path, query):
        h = {k.lower(): v.strip() for k, v in self.headers.items()}
        length = h.get("content-length", "")
        parts = [self.command, h.get("content-encoding", ""), h.get("content-language", ""),
                 "" if length == "0" else length, h.get("content-md5", ""), h.get("content-type", ""), "",
                 h.get("if-modified-since", ""), h.get("if-match", ""), h.get("if-none-match", ""),
                 h.get("if-unmodified-since", ""), h.get("range", "")]
        canon = "".join("%s:%s\n" % (k, " ".join(h[k].split())) for k in sorted(h) if k.startswith("x-ms-"))
        res = "/" + ACCOUNT + path
        for k in sorted({k.lower() for k, _ in query}):
            res += "\n%s:%s" % (k, ",".join(sorted(v for kk, v in query if kk.lower() == k)))
        text = "\n".join(parts) + "\n" + canon + res
        want = base64.b64encode(hmac.new(KEY, text.encode(), hashlib.sha256).digest()).decode()
        return self.headers.get("Authorization", "") == "SharedKey %s:%s" % (ACCOUNT, want)

    def reply(self, code, body=b"", headers=None):
        self.send_response(code)
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        self.send_header("x-ms-request-id", str(counter[0]))
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def handle_any(self):
        url = urlsplit(self.path)
        query = parse_qsl(url.query, keep_blank_values=True)
        q = dict(query)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if not self.signed(url.path, query):
            return self.reply(403)
        segs = [unquote(s) for s in url.path.split("/")[1:]]
        if len(segs) < 2 or segs[0] != ACCOUNT:
            return self.reply(400)
        cname, bname = segs[1], "/".join(segs[2:])
        counter[0] += 1
        if not bname and q.get("restype") == "container":
            if self.command == "PUT":
                if cname in containers:
                    return self.reply(409)
                containers[cname] = {}
                return self.reply(201)
            if cname not in containers:
                return self.reply(404)
            if self.command == "DELETE":
                del containers[cname]
                return self.reply(202)
            if self.command == "GET" and q.get("comp") == "list":
                prefix = q.get("prefix", "")
                items = "".join(
                    "<Blob><Name>%s</Name><Properties><Last-Modified>%s</Last-Modified><Etag>%s</Etag>"
                    "<Content-Length>%d</Content-Length><Content-Type>%s</Content-Type><BlobType>BlockBlob</BlobType>"
                    "</Properties></Blob>" % (escape(n), formatdate(usegmt=True), b[3], len(b[0]), escape(b[1]))
                    for n, b in sorted(containers[cname].items()) if n.startswith(prefix))
                xml = ('<?xml version="1.0" encoding="utf-8"?><EnumerationResults ContainerName="%s"><Blobs>%s</Blobs>'
                       '<NextMarker /></EnumerationResults>' % (escape(cname), items))
                return self.reply(200, xml.encode(), {"Content-Type": "application/xml"})
            return self.reply(200)
        blobs = containers.get(cname)
        if blobs is None:
            return self.reply(404)
        if self.command == "PUT":
            meta = {k[10:].lower(): v for k, v in self.headers.items() if k.lower().startswith("x-ms-meta-")}
            blobs[bname] = (body, self.headers.get("Content-Type", "application/octet-stream"), meta, '"0x%X"' % counter[0])
            return self.reply(201, headers={"ETag": blobs[bname][3]})
        if bname not in blobs:
            return self.reply(404)
        data, ctype, meta, etag = blobs[bname]
        if self.command == "DELETE":
            del blobs[bname]
            return self.reply(202)
        hdrs = {"Content-Type": ctype, "ETag": etag, "x-ms-blob-type": "BlockBlob"}
        hdrs.update({"x-ms-meta-" + k: v for k, v in meta.items()})
        rng = self.headers.get("x-ms-range") or self.headers.get("Range")
        if rng and self.command == "GET":
            a, _, b = rng[6:].partition("-")
            data = data[int(a):int(b) + 1 if b else len(data)]
            return self.reply(206, data, hdrs)
        if self.command == "HEAD":
            hdrs["x-ms-blob-content-length"] = str(len(data))
            self.send_response(200)
            for k, v in hdrs.items():
                self.send_header(k, v)
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            return
        return self.reply(200, data, hdrs)

    do_GET = do_PUT = do_HEAD = do_DELETE = handle_any


server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()

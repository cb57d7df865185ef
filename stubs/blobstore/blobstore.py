#!/usr/bin/env python3
"""Stand-in for the cloud blob storage REST service (path-style, as its local emulator answers),
for 044's TElWinAzureDataStorage in dev mode. Keeps containers and blobs in memory and checks each
request's SharedKey signature against the account key, or its service SAS (version 2015-04-05:
HMAC-SHA256 signature, ISO-8601 start/expiry, permissions, stored access policies). Calls: list
containers, create/delete/HEAD container, container ACL get/set, list blobs, PUT/GET/HEAD/DELETE
blob, copy blob. Usage: blobstore.py ACCOUNT BASE64KEY; prints the port."""
import base64, hashlib, hmac, re, sys, datetime
import xml.etree.ElementTree as ET
from email.utils import formatdate
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qsl, unquote
from xml.sax.saxutils import escape

ACCOUNT, KEY = sys.argv[1], base64.b64decode(sys.argv[2])
containers = {}  # name -> {blob name: (bytes, content type, {meta}, etag)}
props = {}  # container name -> {"mod": date, "etag": etag, "public": level, "ids": [(id, start, expiry, permission)]}
ISO = re.compile(r"^(\d{4})-(\d\d)-(\d\d)T(\d\d):(\d\d)(?::(\d\d)(?:\.\d{1,7})?)?Z$")


def iso(text):
    """A UTC time in ISO-8601 form as the service takes it, or None."""
    m = ISO.match(text or "")
    return m and datetime.datetime(*(int(g or 0) for g in m.groups()))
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

    def sas_ok(self, cname, bname, q, need):
        sp, st, se, si, sr = (q.get(k, "") for k in ("sp", "st", "se", "si", "sr"))
        res = "/blob/%s/%s" % (ACCOUNT, cname) + ("/" + bname if sr == "b" else "")
        text = "\n".join([sp, st, se, res, si] + [q.get(k, "") for k in ("sip", "spr", "sv", "rscc", "rscd", "rsce", "rscl", "rsct")])
        want = base64.b64encode(hmac.new(KEY, text.encode(), hashlib.sha256).digest()).decode()
        if q.get("sv") != "2015-04-05" or not hmac.compare_digest(want, q.get("sig", "")) or cname not in containers:
            return False
        if sr not in ("b", "c") or (sr == "b" and not bname):
            return False
        if si:
            policy = [p for p in props[cname]["ids"] if p[0] == si]
            if not policy:
                return False
            st, se, sp = st or policy[0][1], se or policy[0][2], sp or policy[0][3]
        start, expiry, now = iso(st), iso(se), datetime.datetime.utcnow()
        if (st and not start) or not expiry or (start and now < start) or now > expiry:
            return False
        return need in sp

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
        segs = [unquote(s) for s in url.path.split("/")[1:]]
        if not segs or segs[0] != ACCOUNT:
            return self.reply(400)
        cname, bname = (segs + [""])[1], "/".join(segs[2:])
        listing = q.get("comp") == "list"
        if "sig" in q:
            # a service SAS reaches one container's blobs (and its listing), never the container itself
            need = {"GET": "l" if listing else "r", "HEAD": "r", "PUT": "w", "DELETE": "d"}[self.command]
            if (not bname and not listing) or not self.sas_ok(cname, bname, q, need):
                return self.reply(403)
        elif not self.signed(url.path, query):
            return self.reply(403)
        counter[0] += 1
        if not cname and self.command == "GET" and listing:
            items = "".join(
                "<Container><Name>%s</Name><Properties><Last-Modified>%s</Last-Modified><Etag>%s</Etag></Properties>"
                "</Container>" % (escape(n), props[n]["mod"], props[n]["etag"])
                for n in sorted(containers) if n.startswith(q.get("prefix", "")))
            xml = '<?xml version="1.0" encoding="utf-8"?><EnumerationResults><Containers>%s</Containers><NextMarker /></EnumerationResults>' % items
            return self.reply(200, xml.encode(), {"Content-Type": "application/xml"})
        if not bname and q.get("restype") == "container":
            if self.command == "PUT" and not q.get("comp"):
                if cname in containers:
                    return self.reply(409)
                containers[cname] = {}
                props[cname] = {"mod": formatdate(usegmt=True), "etag": '"0x%X"' % counter[0], "public": "", "ids": []}
                return self.reply(201)
            if cname not in containers:
                return self.reply(404)
            if self.command == "DELETE":
                del containers[cname], props[cname]
                return self.reply(202)
            if q.get("comp") == "acl":
                return self.acl(props[cname], body)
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
        if q.get("comp"):
            return self.reply(400)  # blob properties, leases and blocks are not served
        if self.command == "PUT":
            meta = {k[10:].lower(): v for k, v in self.headers.items() if k.lower().startswith("x-ms-meta-")}
            source = self.headers.get("x-ms-copy-source")
            if source:
                # Copy Blob: the source is a blob of this account, named by its URL
                ssegs = [unquote(s) for s in urlsplit(source).path.split("/")[1:]]
                src = containers.get(ssegs[1], {}).get("/".join(ssegs[2:])) if len(ssegs) > 2 and ssegs[0] == ACCOUNT else None
                if src is None:
                    return self.reply(404)
                blobs[bname] = (src[0], src[1], meta or src[2], '"0x%X"' % counter[0])
                return self.reply(202, headers={"ETag": blobs[bname][3], "x-ms-copy-id": str(counter[0]), "x-ms-copy-status": "success"})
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

    def acl(self, p, body):
        """Get/Set Container ACL: the public access level and up to five stored access policies."""
        if self.command == "PUT":
            level = self.headers.get("x-ms-blob-public-access", "")
            try:
                root = ET.fromstring(body) if body.strip() else ET.Element("SignedIdentifiers")
            except ET.ParseError:
                return self.reply(400)
            ids = [(e.findtext("Id") or "", e.findtext("AccessPolicy/Start") or "", e.findtext("AccessPolicy/Expiry") or "",
                    e.findtext("AccessPolicy/Permission") or "") for e in root.findall("SignedIdentifier")]
            if (root.tag != "SignedIdentifiers" or level not in ("", "container", "blob") or len(ids) > 5
                    or any(not 0 < len(i[0]) <= 64 or (i[1] and not iso(i[1])) or (i[2] and not iso(i[2])) for i in ids)):
                return self.reply(400)
            p["public"], p["ids"] = level, ids
            return self.reply(200)
        xml = '<?xml version="1.0" encoding="utf-8"?><SignedIdentifiers>%s</SignedIdentifiers>' % "".join(
            "<SignedIdentifier><Id>%s</Id><AccessPolicy>%s%s<Permission>%s</Permission></AccessPolicy></SignedIdentifier>"
            % (escape(i), s and "<Start>%s</Start>" % s, e and "<Expiry>%s</Expiry>" % e, escape(pm)) for i, s, e, pm in p["ids"])
        return self.reply(200, xml.encode(), dict({"Content-Type": "application/xml"}, **(
            {"x-ms-blob-public-access": p["public"]} if p["public"] else {})))

    do_GET = do_PUT = do_HEAD = do_DELETE = handle_any


server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()

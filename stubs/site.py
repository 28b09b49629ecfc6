#!/usr/bin/env python3
"""Stand-in for the toolbar's web site, www.mivaro.example: the toolbar's addresses are fixed, so it is
reached as an HTTP proxy (http_proxy) and answers proxy-form requests from its data files.
Usage: site.py PORT [DATADIR]; port 0 takes a free one. It prints its port once it listens.
Stacks are kept in memory, per key; the key is taken as given."""
import sys, os, html
import xml.etree.ElementTree as ET
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

data_dir = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "site")
stacks = {}  # key -> list of {"id", "name", "pages"}


def find_stack(key, stack_id):
    return next((s for s in stacks.get(key, []) if s["id"] == stack_id), None)


class Site(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        path, query = url.path, parse_qs(url.query, keep_blank_values=True)
        key = query.get("key", [""])[0]
        if path == "/searchTypes.xml":
            self.send_file("searchTypes.xml", "text/xml")
        elif path == "/svc/tools/featured_stacks_sm.php":
            self.send_file("featured.xml", "text/xml")
        elif path.startswith("/img/"):
            self.send_file(os.path.basename(path), "image/png")
        elif path.startswith("/svc/stacks/icon/"):
            self.send_file("icon.png", "image/png")
        elif path == "/svc/stacks/listmine/":
            items = "".join("<stack><id>%s</id><name>%s</name></stack>" % (s["id"], html.escape(s["name"]))
                            for s in stacks.get(key, []))
            self.send_text("<stacks>%s</stacks>" % items, "text/xml")
        elif path == "/svc/stacks/create":
            name = ET.fromstring(query["data"][0]).findtext("stackName")
            stack = {"id": str(sum(len(v) for v in stacks.values()) + 1), "name": name, "pages": []}
            stacks.setdefault(key, []).append(stack)
            self.send_text("<stack><id>%s</id></stack>" % stack["id"], "text/xml")
        elif path == "/svc/stacks/add/" and (stack := find_stack(key, query.get("id", [""])[0])):
            stack["pages"].append(ET.fromstring(query["data"][0]).findtext("result/url"))
            self.send_text("<stack><result>ok</result></stack>", "text/xml")
        elif path.startswith("/stack/"):
            stack = next((s for v in stacks.values() for s in v if s["id"] == path[7:]), None)
            if stack is None:
                return self.send_error(404)
            pages = "".join('<li><a href="%s">%s</a></li>' % (html.escape(p), html.escape(p)) for p in stack["pages"])
            self.send_text("<html><body><h1>%s</h1><ul>%s</ul></body></html>" % (html.escape(stack["name"]), pages), "text/html")
        else:
            self.send_error(404)

    def send_file(self, name, content_type):
        try:
            with open(os.path.join(data_dir, name), "rb") as f:
                self.send_bytes(f.read(), content_type)
        except OSError:
            self.send_error(404)

    def send_text(self, text, content_type):
        self.send_bytes(text.encode("utf-8"), content_type + "; charset=utf-8")

    def send_bytes(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Site)
print(server.server_port, flush=True)
server.serve_forever()

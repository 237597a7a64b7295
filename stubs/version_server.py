#!/usr/bin/env python3
"""Stand-in for the version server that URLBuilder addresses (Config.xml's ADDRESS component).

Serves GetFile requests (".../GetFile?appid=..&bank=..&version=..&fileName=NAME") with the file
NAME from the folder given as the second argument, on this machine at the port given as the first.
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        name = os.path.basename(parse_qs(url.query).get("fileName", [""])[0])
        path = os.path.join(sys.argv[2], name)
        if not url.path.endswith("/GetFile") or not name or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print("version server on port", sys.argv[1], flush=True)
    server.serve_forever()

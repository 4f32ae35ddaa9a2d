#!/usr/bin/env python3
"""Stand-in for the callback API that Service1 forwards delivery reports to, on 127.0.0.1.

POST /api/solus/callback_localtext_delrep takes a delivery report as JSON: 200 with {"Status": ...} naming
the target and how many profiles it took, and the body appended to the file given; 400 with a Status
that says what is wrong when targetId is missing or 0, or profiles is empty.
Usage: callback_api.py TAKEN.jsonl [PORT]
"""
import json, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path != "/api/solus/callback_localtext_delrep":
            return self.reply(404, "No such API: " + self.path)
        try:
            report = json.loads(body)
        except ValueError:
            return self.reply(400, "The body is not JSON")
        if not report.get("targetId"):
            return self.reply(400, "targetId is missing")
        if not report.get("profiles"):
            return self.reply(400, "profiles is empty")
        with open(sys.argv[1], "ab") as taken:
            taken.write(body + b"\n")
        self.reply(200, f"Delivery report taken for target {report['targetId']}: {len(report['profiles'])} profiles")

    def reply(self, code, status):
        data = json.dumps({"Status": status}).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 18080), Handler).serve_forever()

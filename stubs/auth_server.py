#!/usr/bin/env python3
# Stand-in for the sign-in server, which is not part of this project: a plain local replacement
# with just the two calls the tracker makes, so that it can sign in and report its version here.
#   POST /login   {"email", "password", "version"} -> 200 {"userId", "email"} or 401 {"error"}
#   POST /version {"userId", "version"}            -> 204, printed
# The accounts it accepts come from accounts.json beside this file.
# Usage: python3 stubs/auth_server.py [port]   (default 5080, bound to 127.0.0.1)
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "accounts.json")) as f:
    ACCOUNTS = json.load(f)


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        if self.path == "/login":
            account = next((a for a in ACCOUNTS
                            if a["email"] == body.get("email") and a["password"] == body.get("password")), None)
            if account is None:
                return self.reply(401, {"error": "Wrong email or password."})
            return self.reply(200, {"userId": account["userId"], "email": account["email"]})
        if self.path == "/version":
            print(f"version {body['version']} for user {body['userId']}", flush=True)
            return self.reply(204, None)
        self.reply(404, {"error": "Not found."})

    def reply(self, status, payload):
        data = b"" if payload is None else json.dumps(payload).encode()
        self.send_response(status)
        if data:
            self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5080
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"sign-in stand-in listening on 127.0.0.1:{port}", flush=True)
    server.serve_forever()

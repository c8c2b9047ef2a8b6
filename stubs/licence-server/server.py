#!/usr/bin/env python3
"""Stand-in for the licence server the web app's LizenzApi talks to (setting LizenzUrl).

Answers HTTPS on 127.0.0.1:5443 (or --host/--port) and refuses every request with an error
answer in the shape of TmsApi.Models (Error{Errormessage, Errorcode}). It issues no token and no
licence: GetAuthToken is refused for every user, the other paths find no issued token.
State: the refused attempts per user, kept in memory and told in the answer.

On first start it makes a local CA and a server certificate for 127.0.0.1 under certs/ with the
openssl tool. The program trusts it through SSL_CERT_FILE=stubs/licence-server/certs/ca.pem.
"""
import argparse
import base64
import json
import os
import ssl
import subprocess
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
CERTS = os.path.join(HERE, "certs")

REFUSED = {}      # user -> number of refused token requests
ISSUED = set()    # tokens issued: stays empty


def make_certs(host):
    ca, key = os.path.join(CERTS, "ca.pem"), os.path.join(CERTS, "ca.key")
    crt, skey = os.path.join(CERTS, "server.pem"), os.path.join(CERTS, "server.key")
    if os.path.exists(crt):
        return crt, skey
    os.makedirs(CERTS, exist_ok=True)
    run = lambda *a: subprocess.run(["openssl", *a], check=True, capture_output=True)
    run("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "365", "-keyout", key, "-out", ca,
        "-subj", "/CN=Lizenzserver Stand-in CA", "-addext", "basicConstraints=critical,CA:TRUE",
        "-addext", "keyUsage=critical,keyCertSign,cRLSign")
    csr = os.path.join(CERTS, "server.csr")
    run("req", "-newkey", "rsa:2048", "-nodes", "-keyout", skey, "-out", csr, "-subj", f"/CN={host}")
    ext = os.path.join(CERTS, "server.ext")
    with open(ext, "w") as f:
        f.write(f"subjectAltName=IP:{host}\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n")
    run("x509", "-req", "-in", csr, "-CA", ca, "-CAkey", key, "-CAcreateserial", "-days", "365",
        "-out", crt, "-extfile", ext)
    return crt, skey


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, message, extra=None):
        body = dict(extra or {})
        body["Error"] = {"Errormessage": message, "Errorcode": status}
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        length = int(self.headers.get("Content-Length") or 0)
        try:
            return json.loads(self.rfile.read(length) or b"{}")
        except ValueError:
            return {}

    def handle_any(self):
        path = self.path.strip("/").split("?")[0]
        request = self.body()
        auth = self.headers.get("Authorization", "")
        if path == "GetAuthToken":
            user = ""
            if auth.startswith("Basic "):
                try:
                    user = base64.b64decode(auth[6:]).decode().split(":", 1)[0]
                except ValueError:
                    pass
            REFUSED[user] = REFUSED.get(user, 0) + 1
            return self.answer(401, f"Benutzer \"{user}\" ist für Kundenkennung \"{request.get('Kundenkennung') or ''}\", "
                                    f"Installation \"{request.get('Installation') or ''}\" nicht freigeschaltet "
                                    f"({REFUSED[user]}. abgewiesene Anfrage).", {"Token": None})
        if path in ("LicenceKT", "KTLicenceSwap", "KTLicenceExtend", "GetLicenceFile"):
            token = auth[7:] if auth.startswith("Bearer ") else None
            if token not in ISSUED:
                return self.answer(401, "Kein gültiges Token.")
        return self.answer(404, f"Unbekannte Abfrage \"{path}\".")

    do_GET = do_POST = do_PUT = handle_any

    def log_message(self, fmt, *args):
        print("licence-server:", fmt % args, flush=True)


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--host", default="127.0.0.1")
    p.add_argument("--port", type=int, default=5443)
    a = p.parse_args()
    if not a.host.startswith("127."):
        raise SystemExit("loopback addresses only")
    crt, key = make_certs(a.host)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(crt, key)
    server = ThreadingHTTPServer((a.host, a.port), Handler)
    server.socket = ctx.wrap_socket(server.socket, server_side=True)
    print(f"licence-server: https://{a.host}:{a.port}/ (CA {os.path.join(CERTS, 'ca.pem')})", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

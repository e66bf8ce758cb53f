#!/usr/bin/env python3
"""Stand-in for the cloud server (https://<host>/tool/...) that FendaTia, BrinoRex and SyncWorker talk to.

A small HTTPS server on 127.0.0.1 with its own in-memory state (users, sessions, GDPR and EULA statements,
user blobs, technical contacts; the site routes keep theirs) answering the endpoints the client code calls,
with the shapes it parses. Its licence, pre-activation and installer-validation endpoints always refuse (403).
What the real cloud would e-mail (activation links, new passwords) is written to this server's log.

The certificate is self-signed for DNS:localhost and made at the first start (openssl); it is copied into the
Mono trust store of the user ($HOME/.config/.mono/new-certs/Trust/<subject hash>.0), so the client's own
certificate validation accepts it. Point the client at "localhost:<port>" (BrinoRex: urmetCloud=localhost:<port>).

Usage: cloud_server.py [--port N] [--port-file FILE] [--seed FILE] [--dir DIR] [--stop-with-stdin]
  --port 0 (default) lets the system choose; the port is printed as "PORT <n>" and written to --port-file.
  --seed FILE: JSON {"users":[{"email","password","prof_category",... profile fields, "active":true}],
               "preactivation_history":{"<email>":[{"SKU_SERIAL_NUMBER","STATUS","PREACTIVATION_TS"}]}}

Route registration convention (for other route files, e.g. routes_share.py next to this one):
  the module defines  register(api)  and is imported by this server if present. Inside it:
      @api.route("POST", r"callmeapi/private/i_am_installer/(?P<site_id>\\d+)")
      def i_am_installer(req, site_id): ...
          return 200, {"data": {"result": "OK"}}
  - the pattern is a regular expression over the path after /tool/ (no leading slash, query string cut off);
    its named groups are passed as keyword arguments;
  - a path with "/private/" needs a login session: req.user is then the logged-in user's dict (else 401);
  - req.json(), req.form(), req.files() (multipart: {name: bytes}), req.body (bytes), req.state (api.state);
  - return (status, body) or (status, body, content_type): a dict/list body is sent as application/json,
    bytes as application/octet-stream, str as text/plain;
  - api.state is the shared state; keep your own data as new attributes on it (e.g. api.state.sites = {}),
    and take api.state.lock around changes.
"""
import argparse
import email.parser
import email.policy
import hashlib
import http.server
import importlib
import json
import os
import re
import secrets
import shutil
import ssl
import subprocess
import sys
import threading
import time
import urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
PROFILE_FIELDS = ["name", "surname", "username", "email", "country", "language", "phoneNumber", "cellphone",
                  "address", "city", "province", "zip_code", "fiscalCode", "business_name", "prof_category",
                  "prof_category_validated", "auth_email", "auth_pers", "auth_sms", "origin", "src_app"]
EULA_LANGS = ["IT", "EN", "FR", "ES", "DE", "PT", "NL", "RU"]


def log(msg):
    sys.stderr.write("[cloud] " + msg + "\n")
    sys.stderr.flush()


def now():
    return time.strftime("%Y-%m-%d %H:%M:%S", time.gmtime())


class State:
    def __init__(self):
        self.lock = threading.RLock()
        self.users = {}            # email (lower case) -> user dict
        self.sessions = {}         # cookie value -> email
        self.next_user_id = 1
        self.gdpr_statements = [
            {"STM_ID": "1", "Mandatory": "1", "Valid": "1", "STM_TITLE_EN": "Privacy policy",
             "STM_CONTENT_EN": "I have read the privacy policy and agree to the processing of my data.",
             "STM_URL_EN": ""},
            {"STM_ID": "2", "Mandatory": "0", "Valid": "1", "STM_TITLE_EN": "Newsletter",
             "STM_CONTENT_EN": "I agree to receive news about products and services.", "STM_URL_EN": ""},
        ]
        self.eula_statements = [
            {"product_code": "SCRATCH-CARD", "STM_ID": "E1", "STM_TYPE": "EULA", "Mandatory": "1", "Valid": "1",
             "Exp_Data": "", "Description": "End user licence agreement", "ISSUE_DATE": "2024-01-01",
             "STM_TITLE_EN": "End user licence agreement",
             "STM_CONTENT_EN": "The licences on this card are granted to the site they are activated for.",
             "STM_URL_EN": ""},
        ]
        self.technical_contacts = [
            {"ct_id": "1", "userId": "0", "name": "Technical", "surname": "Contact", "business_name": "Local distributor",
             "VAT": "", "country": "IT", "language": "it", "email": "distributor@localhost", "city": "Torino",
             "province": "TO", "zip_code": "10100", "address": "", "phone_number": "", "mobile": "", "status": "1"},
        ]

    def add_user(self, data, active, seeded=False):
        email = data["email"]
        user = {f: "" for f in PROFILE_FIELDS}
        # a verified installer comes only from the seed file: registration never sets it
        user.update({k: ("" if v is None else str(v)) for k, v in data.items()
                     if k in PROFILE_FIELDS and (seeded or k != "prof_category_validated") and not isinstance(v, (list, dict))})
        user["username"] = email
        user["userid"] = str(self.next_user_id)
        self.next_user_id += 1
        if not user["prof_category"]:
            user["prof_category"] = "private"
        user.update({"password": data.get("password") or data.get("userpass") or "", "active": active,
                     "pending_deletion": False, "activation_token": secrets.token_hex(8),
                     "gdpr": {}, "eula": {}, "blobs": {},
                     "preactivation_history": []})
        for stm in data.get("stm_list") or []:
            user["gdpr"][str(stm.get("STM_ID"))] = {"DATE": now(), "is_applyed": str(stm.get("is_applyed"))}
        self.users[email.lower()] = user
        return user


class Request:
    def __init__(self, handler, state, user):
        self.handler = handler
        self.state = state
        self.user = user
        self.headers = handler.headers
        if "chunked" in (handler.headers.get("Transfer-Encoding") or "").lower():
            chunks = []
            while True:
                size = int(handler.rfile.readline().split(b";")[0].strip() or b"0", 16)
                chunk = handler.rfile.read(size + 2)[:size]
                if size == 0:
                    break
                chunks.append(chunk)
            self.body = b"".join(chunks)
        else:
            length = int(handler.headers.get("Content-Length") or 0)
            self.body = handler.rfile.read(length) if length else b""

    def json(self):
        try:
            return json.loads(self.body.decode("utf-8") or "null")
        except ValueError:
            return None

    def form(self):
        return {k: v[0] for k, v in urllib.parse.parse_qs(self.body.decode("utf-8")).items()}

    def files(self):
        msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
            b"Content-Type: " + self.headers.get("Content-Type", "").encode("latin-1") + b"\r\n\r\n" + self.body)
        if not msg.is_multipart():
            return {}
        return {part.get_param("name", header="content-disposition"): part.get_payload(decode=True) or b""
                for part in msg.iter_parts()}


class Api:
    def __init__(self, state):
        self.state = state
        self.routes = []

    def route(self, method, pattern):
        def deco(fn):
            self.routes.append((method, re.compile(pattern + r"$"), fn, "/private/" in pattern))
            return fn
        return deco


def profile(user):
    p = {f: user[f] for f in PROFILE_FIELDS}
    p["userid"] = user["userid"]
    p["stm_list"] = [{"STM_ID": k, "is_applyed": v["is_applyed"], "Mandatory": ""} for k, v in user["gdpr"].items()]
    return p


def mail(user, text):
    log("mail to %s: %s" % (user["email"], text))


def register_core(api, base_url):
    st = api.state

    # ---- login and account ------------------------------------------------------------------------------
    @api.route("POST", r"index\.php")
    def login(req):
        f = req.form()
        with st.lock:
            u = st.users.get(f.get("httpd_username", "").lower())
            if not u or u["password"] != f.get("httpd_password") or not u["active"] or u["pending_deletion"]:
                return 401, {"result": "KO"}
            token = secrets.token_hex(16)
            st.sessions[token] = u["email"].lower()
        return 200, {"result": "OK"}, "application/json", {"Set-Cookie": "PHPSESSID=%s; path=/tool/; secure; HttpOnly" % token}

    @api.route("POST", r"webapi/public/index\.php/check_gdpr_27287")
    def login_failure_reason(req):
        f = req.form()
        u = st.users.get(f.get("uname", "").lower())
        if not u or u["password"] != f.get("upsw"):
            code = 3
        elif not u["active"]:
            code = 1
        elif u["pending_deletion"]:
            code = 2
        else:
            code = 0
        return 200, {"exit_code": code}

    @api.route("POST", r"webapi/public/index\.php/check_gdpr_27286")
    def resend_activation(req):
        u = st.users.get(req.form().get("mail", "").lower())
        if not u or u["active"]:
            return 404, {"result": "KO"}
        mail(u, "activate your account: %sactivate/%s" % (base_url(), u["activation_token"]))
        return 200, {"result": "OK"}

    @api.route("GET", r"activate/(?P<token>\w+)")
    def activate(req, token):
        with st.lock:
            for u in st.users.values():
                if u["activation_token"] == token:
                    u["active"] = True
                    return 200, "account activated"
        return 404, "unknown activation link"

    @api.route("PUT", r"multiapi/public/register/")
    def register(req):
        data = req.json() or {}
        if not data.get("email") or not data.get("userpass"):
            return 400, {"result": "KO", "error": "missing_fields"}
        with st.lock:
            if data["email"].lower() in st.users:
                return 409, {"result": "KO", "error": "user_already_exists"}
            u = st.add_user(data, active=False)
        mail(u, "activate your account: %sactivate/%s" % (base_url(), u["activation_token"]))
        return 200, {"result": "OK", "userid": u["userid"]}

    @api.route("POST", r"multiapi/public/recovery/")
    def recovery(req):
        u = st.users.get(((req.json() or {}).get("email") or "").lower())
        if not u:
            return 404, {"result": "KO"}
        with st.lock:
            u["password"] = secrets.token_urlsafe(9)
        mail(u, "your new password: " + u["password"])
        return 200, {"result": "OK"}

    @api.route("GET", r"multiapi/private/getuserprofile/")
    def get_profile(req):
        return 200, profile(req.user)

    @api.route("POST", r"multiapi/private/updateuserprofile/")
    def update_profile(req):
        data = req.json() or {}
        with st.lock:
            for k, v in data.items():
                if k in PROFILE_FIELDS and k not in ("username", "email", "prof_category_validated") and not isinstance(v, (list, dict)):
                    req.user[k] = "" if v is None else str(v)
        return 200, {"result": "OK"}

    @api.route("POST", r"multiapi/private/user/password")
    def change_password(req):
        data = req.json() or {}
        with st.lock:
            if data.get("oldpwd") != req.user["password"] or not data.get("newpwd"):
                return 403, {"result": "KO"}
            req.user["password"] = data["newpwd"]
        return 200, {"result": "OK"}

    @api.route("GET", r"multiapi/private/deleteuser")
    def delete_user(req):
        with st.lock:
            req.user["pending_deletion"] = True
            for token in [t for t, e in st.sessions.items() if e == req.user["email"].lower()]:
                del st.sessions[token]
        return 200, {"result": "OK"}

    @api.route("GET", r"multiapi/private/installerById/(?P<userid>\w+)")
    def installer_by_id(req, userid):
        for u in st.users.values():
            if u["userid"] == userid and u["prof_category"] == "installer":
                return 200, {"userid": u["userid"], "email": u["email"], "business_name": u["business_name"]}
        return 404, {"result": "KO"}

    # ---- GDPR ----------------------------------------------------------------------------------------------
    @api.route("POST", r"webapi/public/get_gdpr_stm/")
    def gdpr_statements(req):
        origin = req.files().get("origin", b"").decode("utf-8")
        return 200, [dict(s, App_Name=origin) for s in st.gdpr_statements]

    @api.route("POST", r"multiapi/private/user/getGDPR_status")
    def gdpr_status(req):
        return 200, [{"STM_ID": k, "DATE": v["DATE"], "is_applyed": v["is_applyed"]} for k, v in req.user["gdpr"].items()]

    @api.route("POST", r"multiapi/private/updateuserGDPR/")
    def gdpr_update(req):
        data = req.json() or {}
        with st.lock:
            for stm in data.get("stm_list") or []:
                req.user["gdpr"][str(stm.get("STM_ID"))] = {"DATE": now(), "is_applyed": str(stm.get("is_applyed"))}
        return 200, {"result": "OK"}

    # ---- EULA per card serial -------------------------------------------------------------------------------
    @api.route("POST", r"webapi/public/getEULAlist_PRODUCT_SN")
    def eula_list(req):
        if not req.form().get("product_sn"):
            return 400, {"result": "KO"}
        blank = {k + "_" + l: "" for k in ("STM_TITLE", "STM_CONTENT", "STM_URL") for l in EULA_LANGS}
        return 200, [dict(blank, **s) for s in st.eula_statements]

    @api.route("POST", r"multiapi/private/user/getEULA_ProductSN")
    def eula_status(req):
        sn = (req.json() or {}).get("product_sn", "")
        return 200, list(req.user["eula"].get(sn, {}).values())

    @api.route("POST", r"multiapi/private/updateEULA_ProductSN/")
    def eula_update(req):
        data = req.json() or {}
        sn = data.get("product_sn")
        if not sn:
            return 400, {"result": "KO"}
        with st.lock:
            answers = req.user["eula"].setdefault(sn, {})
            for a in data.get("stm_list") or []:
                answers[str(a.get("STM_ID"))] = {"USERNAME": req.user["username"], "STM_ID": str(a.get("STM_ID")),
                                                 "product_code": a.get("product_code") or "", "Date": now(),
                                                 "is_applyed": str(a.get("is_applyed"))}
        return 200, {"result": "OK"}

    # ---- licences: always refused ---------------------------------------------------------------------------
    def refuse(req, **kw):
        return 403, {"result": "KO", "error": "not_allowed"}

    for method in ("GET", "POST", "PUT", "DELETE", "OPTIONS"):
        api.route(method, r"licence/.*")(refuse)
    api.route("POST", r"multiapi/private/installer/preactivate/.*")(refuse)
    api.route("POST", r"multiapi/private/installer/validation_request/.*")(refuse)

    @api.route("GET", r"multiapi/private/installer/preactivate-history")
    def preactivation_history(req):
        return 200, req.user["preactivation_history"]

    @api.route("GET", r"multiapi/private/installer/getCT_list")
    def technical_contacts(req):
        return 200, st.technical_contacts

    # ---- user blobs -----------------------------------------------------------------------------------------
    @api.route("GET", r"multiapi/private/userdata/")
    def blob_list(req):
        return 200, [{"key": k, "size": len(b["data"]), "md5": hashlib.md5(b["data"]).hexdigest(),
                      "creation_date": b["creation_date"]} for k, b in req.user["blobs"].items()]

    @api.route("POST", r"multiapi/private/userdata/(?P<key>[^/]+)")
    def blob_put(req, key):
        files = req.files()
        if key not in files:
            return 400, {"result": "KO"}
        with st.lock:
            req.user["blobs"][key] = {"data": files[key], "creation_date": int(time.time())}
        return 200, {"result": "OK"}

    @api.route("GET", r"multiapi/private/userdata/(?P<key>[^/]+)")
    def blob_get(req, key):
        b = req.user["blobs"].get(key)
        return (200, b["data"]) if b else (404, {"result": "KO"})

    @api.route("DELETE", r"multiapi/private/userdata/(?P<key>[^/]+)")
    def blob_delete(req, key):
        with st.lock:
            return (200, {"result": "OK"}) if req.user["blobs"].pop(key, None) else (404, {"result": "KO"})


def make_handler(api):
    class Handler(http.server.BaseHTTPRequestHandler):
        protocol_version = "HTTP/1.1"

        def log_message(self, fmt, *args):
            log("%s %s" % (self.address_string(), fmt % args))

        def dispatch(self):
            parsed = urllib.parse.urlsplit(self.path)
            path = urllib.parse.unquote(parsed.path)
            if not path.startswith("/tool/"):
                return self.reply(404, {"result": "KO"})
            path = path[len("/tool/"):]
            user = None
            for name, value in [c.strip().split("=", 1) for c in (self.headers.get("Cookie") or "").split(";") if "=" in c]:
                if name == "PHPSESSID" and value in api.state.sessions:
                    user = api.state.users.get(api.state.sessions[value])
            req = Request(self, api.state, user)
            for method, rx, fn, private in api.routes:
                m = rx.match(path)
                if m and method == self.command:
                    if private and user is None:
                        return self.reply(401, {"result": "KO", "error": "not_logged_in"})
                    try:
                        answer = fn(req, **m.groupdict())
                    except Exception as e:
                        log("error in %s: %r" % (path, e))
                        answer = (500, {"result": "KO", "error": "server_error"})
                    return self.reply(*answer)
            return self.reply(404, {"result": "KO", "error": "unknown_endpoint"})

        def reply(self, status, body, content_type=None, headers=None):
            if isinstance(body, (dict, list)):
                data, ctype = json.dumps(body).encode("utf-8"), "application/json"
            elif isinstance(body, bytes):
                data, ctype = body, "application/octet-stream"
            else:
                data, ctype = str(body).encode("utf-8"), "text/plain; charset=utf-8"
            self.send_response(status)
            self.send_header("Content-Type", content_type or ctype)
            self.send_header("Content-Length", str(len(data)))
            for k, v in (headers or {}).items():
                self.send_header(k, v)
            self.end_headers()
            self.wfile.write(data)

        do_GET = do_POST = do_PUT = do_DELETE = do_OPTIONS = dispatch

    return Handler


def make_certificate(directory):
    """Self-signed certificate for localhost, trusted in the user's Mono store."""
    os.makedirs(directory, exist_ok=True)
    cert, key = os.path.join(directory, "cloud-cert.pem"), os.path.join(directory, "cloud-key.pem")
    if not (os.path.exists(cert) and os.path.exists(key)):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "825", "-sha256",
                        "-subj", "/O=Cloud stand-in/CN=localhost", "-keyout", key, "-out", cert,
                        "-addext", "subjectAltName=DNS:localhost,IP:127.0.0.1",
                        "-addext", "basicConstraints=critical,CA:TRUE"],
                       check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    subject_hash = subprocess.run(["openssl", "x509", "-subject_hash", "-noout", "-in", cert], check=True,
                                  capture_output=True, text=True).stdout.strip()
    trust = os.path.join(os.path.expanduser("~"), ".config", ".mono", "new-certs", "Trust")
    os.makedirs(trust, exist_ok=True)
    shutil.copyfile(cert, os.path.join(trust, subject_hash + ".0"))
    return cert, key


def main():
    ap = argparse.ArgumentParser(description="Cloud server stand-in")
    ap.add_argument("--port", type=int, default=0)
    ap.add_argument("--port-file")
    ap.add_argument("--seed")
    ap.add_argument("--dir", default=os.path.join(HERE, ".run"))
    ap.add_argument("--stop-with-stdin", action="store_true", help="stop when standard input closes (its starter ended)")
    args = ap.parse_args()
    if args.stop_with_stdin:
        threading.Thread(target=lambda: (sys.stdin.buffer.read(), os._exit(0)), daemon=True).start()

    state = State()
    if args.seed:
        with open(args.seed) as f:
            seed = json.load(f)
        for u in seed.get("users", []):
            state.add_user(u, active=u.get("active", True), seeded=True)
        for email, entries in seed.get("preactivation_history", {}).items():
            state.users[email.lower()]["preactivation_history"] = entries

    cert, key = make_certificate(args.dir)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), None)
    port = server.server_address[1]
    api = Api(state)
    register_core(api, lambda: "https://localhost:%d/tool/" % port)
    sys.path.insert(0, HERE)
    if os.path.exists(os.path.join(HERE, "routes_share.py")):
        importlib.import_module("routes_share").register(api)
    if os.path.exists(os.path.join(HERE, "routes_iit.py")):
        importlib.import_module("routes_iit").register(api)
    if os.path.exists(os.path.join(HERE, "routes_updatefiles.py")):
        importlib.import_module("routes_updatefiles").register(api)
    server.RequestHandlerClass = make_handler(api)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(cert, key)
    server.socket = ctx.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    server.daemon_threads = True

    if args.port_file:
        tmp = args.port_file + ".tmp"
        with open(tmp, "w") as f:
            f.write(str(port))
        os.replace(tmp, args.port_file)
    print("PORT %d" % port, flush=True)
    log("listening on https://localhost:%d/tool/" % port)
    server.serve_forever()


if __name__ == "__main__":
    main()

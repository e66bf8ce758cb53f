"""Site routes of the cloud stand-in (sites, ownership and installer transfers, site configuration data).

Imported by cloud_server.py when present; see the registration convention at the top of cloud_server.py:
    def register(api):
        @api.route("GET", r"callmeapi/private/get_site_by_norvidor_uid/(?P<uid>[^/]+)")
        def get_site(req, uid):
            ...
            return 200, {"result_code": "Success", "data": {...}}

State (api.state.sites, by site id): name, description, NorviDor UID, owner and installer (e-mails), the pending
site transfer and the pending installer transfer, and the two configuration blobs (installer and admin data),
kept as the gzip bytes the client sent. Each channel of a site's KXML ("<site id>_<n>") gets a sharing token at its first
request, kept in api.state.sharing_tokens. A site transfer or an installer handoff stays pending until the receiving
account accepts it (accept_transfer, standing in for the receiver's own app, which is not part of this suite);
cancelling it leaves the site as it was. TransferResult answers: {"data": {"result": "OK"|"KO", "error": ...}}.
"""
import secrets
import time


def register(api):
    st = api.state
    st.sites = {}
    st.next_site_id = 1

    def ok():
        return 200, {"data": {"result": "OK", "error": ""}}

    def ko(error):
        return 200, {"data": {"result": "KO", "error": error}}

    def person(email):
        u = st.users.get((email or "").lower())
        return {"email": email, "first_name": u["name"] if u else "", "last_name": u["surname"] if u else ""}

    def by_uid(uid):
        return next((s for s in st.sites.values() if s["norvidor_uid"] == uid), None)

    def by_id(site_id):
        return st.sites.get(int(site_id))

    def me(req):
        return req.user["email"]

    def is_installer(email):
        u = st.users.get((email or "").lower())
        return u is not None and u["prof_category"] == "installer"

    def site_json(s):
        data = {"site_id": s["site_id"], "name": s["name"], "description": s["description"],
                "norvidor_uid": s["norvidor_uid"], "site_owner": person(s["owner"]),
                "last_change_to_installer_data": {"edited_on": s["edited_on"]}}
        if s["installer"]:
            data["site_installer"] = dict(person(s["installer"]), enabled=s["installer_enabled"])
        # The client reads these two only when they are there: absent means no transfer.
        if s["in_transfer_to"]:
            data["in_transfer_to"] = person(s["in_transfer_to"])
        if s["installer_transfer"]:
            t = s["installer_transfer"]
            data["in_installer_transfer_to"] = dict(person(t["email"]), started_by=t["started_by"])
        return data

    # ---- sites ----------------------------------------------------------------------------------------------
    @api.route("GET", r"callmeapi/private/get_site_by_norvidor_uid/(?P<uid>[^/]+)")
    def get_site(req, uid):
        with st.lock:
            s = by_uid(uid)
            if s is None:
                return 404, {"http_code": 404, "result_code": "UnknownSiteId"}
            return 200, {"http_code": 200, "result_code": "Success", "data": site_json(s)}

    @api.route("PUT", r"callmeapi/private/create_new_site/")
    def create_site(req):
        data = req.json() or {}
        uid = data.get("norvidor_uid") or ""
        with st.lock:
            if not uid or by_uid(uid) is not None:
                return 400, {"http_code": 400, "result_code": "Fail"}
            s = {"site_id": st.next_site_id, "name": data.get("name") or "", "description": data.get("description") or "",
                 "norvidor_uid": uid, "owner": me(req), "installer": "", "installer_enabled": "0",
                 "in_transfer_to": None, "installer_transfer": None, "devices": [],
                 "installer_data": None, "admin_data": None, "edited_on": ""}
            st.sites[s["site_id"]] = s
            st.next_site_id += 1
            return 200, {"http_code": 200, "result_code": "Success", "data": site_json(s)}

    @api.route("PUT", r"callmeapi/private/add_new_device/(?P<site_id>\d+)/(?P<uid>[^/]+)")
    def add_device(req, site_id, uid):
        with st.lock:
            s = by_id(site_id)
            if s is None:
                return 404, {"http_code": 404, "result_code": "UnknownSiteId"}
            if me(req) not in (s["owner"], s["installer"]):
                return 403, {"http_code": 403, "result_code": "PermissionDenied"}
            if uid not in s["devices"]:
                s["devices"].append(uid)
            return 200, {"http_code": 200, "result_code": "Success", "data": {"device_uid": uid, "site_id": s["site_id"]}}

    @api.route("POST", r"callmeapi/private/set_site_info/(?P<site_id>\d+)/")
    def set_site_info(req, site_id):
        data = req.json() or {}
        with st.lock:
            s = by_id(site_id)
            if s is None:
                return 404, {"http_code": 404, "result_code": "UnknownSiteId"}
            if me(req) not in (s["owner"], s["installer"]):
                return 403, {"http_code": 403, "result_code": "PermissionDenied"}
            s["name"] = data.get("name") or s["name"]
            s["description"] = data.get("description") if data.get("description") is not None else s["description"]
            return 200, {"http_code": 200, "result_code": "Success", "data": site_json(s)}

    # ---- site configuration (opaque gzip bytes) -------------------------------------------------------------
    def config_route(kind):
        @api.route("GET", r"callmeapi/private/get_site_%s_data/(?P<uid>[^/]+)" % kind)
        def get_data(req, uid):
            with st.lock:
                s = by_uid(uid)
                if s is None or s[kind + "_data"] is None:
                    return 404, {"result": "KO"}
                if me(req) not in (s["owner"], s["installer"]):
                    return 403, {"result": "KO"}
                return 200, s[kind + "_data"]

        @api.route("POST", r"callmeapi/private/set_site_%s_data/(?P<uid>[^/]+)" % kind)
        def set_data(req, uid):
            with st.lock:
                s = by_uid(uid)
                if s is None:
                    return 404, {"result": "KO"}
                if me(req) not in (s["owner"], s["installer"]):
                    return 403, {"result": "KO"}
                s[kind + "_data"] = req.body
                if kind == "installer":
                    s["edited_on"] = time.strftime("%Y-%m-%d %H:%M:%S", time.gmtime())
                return 200, {"result": "OK"}

    config_route("installer")
    config_route("admin")

    # ---- channel sharing tokens (a site's channels: those of the KXML in its installer data) -----------------
    st.sharing_tokens = {}

    @api.route("GET", r"callmeapi/private/get_sharing_token/(?P<site_id>\d+)_(?P<number>[1-9]\d*)")
    def get_sharing_token(req, site_id, number):
        channel = site_id + "_" + number
        with st.lock:
            s = by_id(site_id)
            if s is None or s["installer_data"] is None:
                return 404, {"http_code": 404, "result_code": "UnknownChannelId"}
            if me(req) not in (s["owner"], s["installer"]):
                return 403, {"http_code": 403, "result_code": "PermissionDenied"}
            token = st.sharing_tokens.setdefault(channel, secrets.token_urlsafe(16))
            return 200, {"http_code": 200, "result_code": "Success",
                         "data": {"channel_id": channel, "sharing_token": token}}

    # ---- installer role -------------------------------------------------------------------------------------
    @api.route("POST", r"callmeapi/private/i_am_installer/(?P<site_id>-?\d+)")
    def i_am_installer(req, site_id):
        with st.lock:
            s = by_id(site_id)
            if s is None:
                return ko("site_does_not_exist")
            if not is_installer(me(req)):
                return ko("target_not_installer")
            if s["installer"] and s["installer"] != me(req):
                return ko("receiver_already_installer")
            s["installer"], s["installer_enabled"] = me(req), "1"
            return ok()

    @api.route("POST", r"callmeapi/private/make_me_installer/(?P<site_id>-?\d+)")
    def make_me_installer(req, site_id):
        with st.lock:
            s = by_id(site_id)
            if s is None:
                return ko("site_does_not_exist")
            if not is_installer(me(req)):
                return ko("target_not_installer")
            if s["installer"] == me(req):
                return ko("receiver_already_installer")
            if s["installer_transfer"]:
                return ko("installer_already_in_transfer")
            s["installer_transfer"] = {"email": me(req), "started_by": me(req), "transfer_ownership": "0", "blobs": []}
            return ok()

    @api.route("POST", r"callmeapi/private/make_me_installer_cancel/(?P<site_id>-?\d+)")
    def make_me_installer_cancel(req, site_id):
        with st.lock:
            s = by_id(site_id)
            if s is None:
                return ko("site_does_not_exist")
            t = s["installer_transfer"]
            if not t or t["email"] != me(req) or t["started_by"] != me(req):
                return ko("no_request_in_progress")
            s["installer_transfer"] = None
            return ok()

    @api.route("POST", r"callmeapi/private/transfer_installer/")
    def transfer_installer(req):
        data = req.json() or {}
        target = data.get("new_installer_email") or ""
        with st.lock:
            s = by_id(data.get("site_id", -1))
            if s is None:
                return ko("site_does_not_exist")
            if me(req) not in (s["owner"], s["installer"]):
                return ko("site_not_owned")
            if data.get("transfer_ownership") == "1" and s["owner"] != me(req):
                return ko("site_not_owned")
            if target.lower() not in st.users:
                return ko("new_installer_does_not_exist")
            if not is_installer(target):
                return ko("target_not_installer")
            if s["installer"] == target:
                return ko("receiver_already_installer")
            if s["in_transfer_to"]:
                return ko("site_ownership_in_transfer")
            if s["installer_transfer"]:
                return ko("installer_already_in_transfer")
            s["installer_transfer"] = {"email": target, "started_by": me(req),
                                       "transfer_ownership": data.get("transfer_ownership") or "0",
                                       "blobs": list(data.get("site_config_blobs") or [])}
            return ok()

    @api.route("POST", r"callmeapi/private/cancel_transfer_installer/(?P<site_id>-?\d+)")
    def cancel_transfer_installer(req, site_id):
        with st.lock:
            s = by_id(site_id)
            if s is None:
                return ko("site_does_not_exist")
            t = s["installer_transfer"]
            if not t or t["started_by"] != me(req):
                return ko("no_transfer_in_progress")
            s["installer_transfer"] = None
            return ok()

    # ---- site ownership -------------------------------------------------------------------------------------
    @api.route("POST", r"callmeapi/private/transfer_site/")
    def transfer_site(req):
        data = req.json() or {}
        target = data.get("new_admin_email") or ""
        with st.lock:
            s = by_id(data.get("site_id", -1))
            if s is None:
                return ko("site_does_not_exist")
            if s["owner"] != me(req):
                return ko("site_not_owned")
            if target.lower() not in st.users:
                return ko("new_admin_does_not_exist")
            if s["in_transfer_to"]:
                return ko("site_already_in_transfer")
            if s["installer_transfer"] and s["installer_transfer"]["transfer_ownership"] == "1":
                return ko("site_ownership_in_transfer")
            s["in_transfer_to"] = st.users[target.lower()]["email"]
            return ok()

    @api.route("POST", r"callmeapi/private/cancel_site_transfer/(?P<site_id>-?\d+)")
    def cancel_site_transfer(req, site_id):
        with st.lock:
            s = by_id(site_id)
            if s is None:
                return ko("site_does_not_exist")
            if s["owner"] != me(req):
                return ko("site_not_owned")
            if not s["in_transfer_to"]:
                return ko("no_transfer_in_progress")
            s["in_transfer_to"] = None
            return ok()

    # ---- the receiving side (its app is not part of this suite) ---------------------------------------------
    @api.route("POST", r"callmeapi/private/accept_transfer/(?P<site_id>\d+)")
    def accept_transfer(req, site_id):
        """The logged-in user accepts what waits for them on this site: the site transfer addressed to them,
        the installer handoff addressed to them, or (as the owner) another installer's request."""
        with st.lock:
            s = by_id(site_id)
            if s is None:
                return ko("site_does_not_exist")
            done = False
            if s["in_transfer_to"] == me(req):
                s["owner"], s["in_transfer_to"], done = me(req), None, True
            t = s["installer_transfer"]
            if t and (t["email"] == me(req) and t["started_by"] != me(req) or
                      t["email"] == t["started_by"] and s["owner"] == me(req)):
                starter = st.users.get(t["started_by"].lower())
                receiver = st.users.get(t["email"].lower())
                for key in t["blobs"]:
                    if starter and receiver and key in starter["blobs"]:
                        receiver["blobs"][key] = dict(starter["blobs"][key])
                s["installer"], s["installer_enabled"] = t["email"], "1"
                if t["transfer_ownership"] == "1":
                    s["owner"] = t["email"]
                s["installer_transfer"], done = None, True
            return ok() if done else ko("no_transfer_in_progress")

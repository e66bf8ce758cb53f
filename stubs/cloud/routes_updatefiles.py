"""Routes of DorroVan's update-file service (SelroVia.UFDownloader), registered into the cloud stand-in.

The files are the ones this server keeps in its folder (env CLOUD_UPDATEFILES_DIR, default .run/updatefiles
next to this file), laid out <level>/<target>/<version>/<flavour>/<file name>; publish one by copying it there.
  GET v3/updatefiles?level=<release|qac|debug>  the files of that level, as JSON
                                                [{"uid", "target", "version", "flavour", "filename"}]
  GET v3/updatefiles/<uid>                      the file (404 for an unknown uid)
A file's uid comes from its place in the folder, so it stays the same across starts.
"""
import hashlib
import os
import urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))


def register(api):
    root = os.environ.get("CLOUD_UPDATEFILES_DIR", os.path.join(HERE, ".run", "updatefiles"))

    def kept():
        for folder, _, names in os.walk(root):
            for name in sorted(names):
                path = os.path.join(folder, name)
                parts = os.path.relpath(path, root).split(os.sep)
                if len(parts) == 5:
                    yield path, {"uid": hashlib.sha1("/".join(parts).encode("utf-8")).hexdigest()[:16],
                                 "level": parts[0], "target": parts[1], "version": parts[2],
                                 "flavour": parts[3], "filename": parts[4]}

    @api.route("GET", r"v3/updatefiles")
    def update_files(req):
        level = urllib.parse.parse_qs(urllib.parse.urlsplit(req.handler.path).query).get("level", [""])[0]
        if not level:
            return 400, {"result": "KO", "error": "missing_level"}
        return 200, [{k: v for k, v in e.items() if k != "level"} for _, e in kept() if e["level"] == level]

    @api.route("GET", r"v3/updatefiles/(?P<uid>\w+)")
    def update_file(req, uid):
        for path, e in kept():
            if e["uid"] == uid:
                with open(path, "rb") as f:
                    return 200, f.read()
        return 404, {"result": "KO", "error": "unknown_file"}

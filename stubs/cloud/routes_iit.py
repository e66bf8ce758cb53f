"""Routes of the launcher's servers (IITLauncher), registered into the cloud stand-in.

The launcher's update, firmware and usage-statistics servers are settings (updateServerUrl,
firmwareServerUrl, usageStatsUrl) pointed at this server:
  GET  NorviDor/BrinoRex/getIITManifest.php?level=&region=  self-update manifest (AutoUpdater XML):
       the launcher version this server offers (env IIT_LAUNCHER_VERSION, default 3.6.0.0; mandatory
       with IIT_LAUNCHER_MANDATORY=1) and the cloud host BrinoRex should use (this server)
  GET  NorviDor/BrinoRex/<level>/<region>/IITLauncherSetup-<version>.exe  the offered launcher
       installer: the configurator stand-in (env IIT_LAUNCHER_INSTALLER, default
       ../configurator/bin/Debug/configurator.exe), which records its arguments in configurator.log
       beside itself; 404 for another version or when that file does not exist
  GET  Releases/getManifest.php?version=v3&level=&region=   firmware manifest (iit/manifest.xml, with
       this server's URL in its links)
  GET  Releases/NorviDor-<family>/<level>/BrinoRex<build>.zip  installer-tools zip: the files of the
       built BrinoRex (env IIT_COMPONENT_DIR, default ../../BrinoRex/bin/Debug) with the build
       stamped in (also 2.2.0-23's, whose address the launcher names: family 2.2.0-23, build 2.2.0-30);
       404 when that folder does not exist
  POST Stats/info.php                                       usage sample (JSON), kept and logged
"""
import io
import json
import os
import urllib.parse
import zipfile

HERE = os.path.dirname(os.path.abspath(__file__))


def register(api):
    st = api.state
    st.usage_stats = []

    def base(req):
        return "https://%s/tool/" % req.headers.get("Host", "localhost")

    def query(req):
        return {k: v[0] for k, v in urllib.parse.parse_qs(urllib.parse.urlsplit(req.handler.path).query).items()}

    @api.route("GET", r"NorviDor/BrinoRex/getIITManifest\.php")
    def update_manifest(req):
        q = query(req)
        version = os.environ.get("IIT_LAUNCHER_VERSION", "3.6.0.0")
        xml = ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<item>\n"
               "  <version>%s</version>\n"
               "  <url>%sNorviDor/BrinoRex/%s/%s/IITLauncherSetup-%s.exe</url>\n"
               "  <mandatory>%s</mandatory>\n"
               "  <belbedexCloud>%s</belbedexCloud>\n</item>\n") % (
            version, base(req), q.get("level", "release"), q.get("region", "eu"), version,
            "true" if os.environ.get("IIT_LAUNCHER_MANDATORY") == "1" else "false",
            req.headers.get("Host", "localhost"))
        return 200, xml, "application/xml"

    @api.route("GET", r"NorviDor/BrinoRex/\w+/\w+/IITLauncherSetup-(?P<version>[^/]+)\.exe")
    def launcher_installer(req, version):
        path = os.environ.get("IIT_LAUNCHER_INSTALLER",
                              os.path.join(HERE, "..", "configurator", "bin", "Debug", "configurator.exe"))
        if version != os.environ.get("IIT_LAUNCHER_VERSION", "3.6.0.0") or not os.path.isfile(path):
            return 404, {"result": "KO", "error": "no_installer"}
        with open(path, "rb") as f:
            return 200, f.read(), "application/octet-stream"

    @api.route("GET", r"Releases/getManifest\.php")
    def firmware_manifest(req):
        with open(os.path.join(HERE, "iit", "manifest.xml"), encoding="utf-8") as f:
            return 200, f.read().replace("{base}", base(req)), "application/xml"

    @api.route("GET", r"Releases/NorviDor-(?P<family>[^/]+)/(?P<level>\w+)/BrinoRex(?P<build>[^/]+)\.zip")
    def component_zip(req, family, level, build):
        folder = os.environ.get("IIT_COMPONENT_DIR", os.path.join(HERE, "..", "..", "BrinoRex", "bin", "Debug"))
        if not os.path.isdir(folder):
            return 404, {"result": "KO", "error": "no_component"}
        data = io.BytesIO()
        with zipfile.ZipFile(data, "w", zipfile.ZIP_DEFLATED) as z:
            for root, _, files in os.walk(folder):
                for name in files:
                    path = os.path.join(root, name)
                    z.write(path, os.path.relpath(path, folder))
            z.writestr("build.txt", "%s %s %s\n" % (family, level, build))
        return 200, data.getvalue(), "application/zip"

    @api.route("POST", r"Stats/info\.php")
    def usage_stats(req):
        sample = req.json()
        if not isinstance(sample, dict) or "tool" not in sample or "op" not in sample:
            return 400, {"result": "KO"}
        with st.lock:
            st.usage_stats.append(sample)
        print("[cloud] usage stats: %s %s %s" % (sample.get("tool"), sample.get("version"), sample.get("op")),
              file=__import__("sys").stderr, flush=True)
        return 200, {"result": "OK"}

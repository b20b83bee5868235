#!/usr/bin/env python3
"""Stand-in for a WMS server: Debian's cgi-mapserver (/usr/lib/cgi-bin/mapserv) behind a small CGI
web server on 127.0.0.1.

    server.py PORT RASTER [USER PASSWORD]

writes RASTER.map from geoviewer.map (the raster as a layer named after its file; the system is read
with gdalsrsinfo from gdal-bin) and serves
http://127.0.0.1:PORT/cgi-bin/wms?map=RASTER.map&... through MapServer. With USER and PASSWORD
every request must bring them (HTTP basic authentication). It prints the map path for
MF.GeoViewer.ini and runs until it is stopped.
"""
import base64
import os
import subprocess
import sys
import tempfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

port, raster = int(sys.argv[1]), os.path.abspath(sys.argv[2])
login = sys.argv[3] + ":" + sys.argv[4] if len(sys.argv) > 4 else None
layer = os.path.splitext(os.path.basename(raster))[0]
mapfile = os.path.splitext(raster)[0] + ".map"
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "geoviewer.map")) as f:
    projection = subprocess.run(["gdalsrsinfo", "-o", "proj4", raster], capture_output=True, text=True).stdout.strip().strip("'")
    text = f.read().replace("@LAYER@", layer).replace("@RASTER@", raster).replace("@PROJECTION@", projection)
with open(mapfile, "w") as f:
    f.write(text)
config = os.path.join(tempfile.mkdtemp(), "mapserver.conf")
with open(config, "w") as f:
    f.write('CONFIG\n  ENV\n    MS_MAP_PATTERN "."\n  END\nEND\n')


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path, _, query = self.path.partition("?")
        if path != "/cgi-bin/wms":
            return self.send_error(404)
        if login and self.headers.get("Authorization") != "Basic " + base64.b64encode(login.encode()).decode():
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="wms"')
            self.send_header("Content-Length", "0")
            return self.end_headers()
        env = dict(os.environ, REQUEST_METHOD="GET", QUERY_STRING=query, SCRIPT_NAME=path, SERVER_NAME="127.0.0.1",
                   SERVER_PORT=str(port), SERVER_PROTOCOL="HTTP/1.1", GATEWAY_INTERFACE="CGI/1.1",
                   MAPSERVER_CONFIG_FILE=config)
        output = subprocess.run(["/usr/lib/cgi-bin/mapserv"], env=env, capture_output=True).stdout
        head, _, body = output.partition(b"\r\n\r\n") if b"\r\n\r\n" in output else output.partition(b"\n\n")
        headers = [line.split(":", 1) for line in head.decode("latin-1").splitlines() if ":" in line]
        status = next((int(v.split()[0]) for k, v in headers if k.lower() == "status"), 200)
        self.send_response(status)
        for key, value in headers:
            if key.lower() != "status":
                self.send_header(key, value.strip())
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


print("WMS map for MF.GeoViewer.ini: http://127.0.0.1:%d/cgi-bin/wms?map=%s?%s" % (port, mapfile, layer), flush=True)
ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()

#!/usr/bin/env python3
"""Stand-in for the geocoding service of the address search: a small HTTP server on 127.0.0.1.

    server.py PORT GAZETTEER

answers GET /maps/api/geocode/xml?latlng=LAT,LNG&address=TEXT&sensor=...&key=... with a
GeocodeResponse XML (status, result, formatted_address, geometry/location/lat and lng). The
gazetteer is a UTF-8 text file, one place a line: "latitude;longitude;formatted address". A place
is found when every word of the address is in its formatted address (case ignored); with latlng
the nearest come first. An empty address is an INVALID_REQUEST, no place ZERO_RESULTS.
"""
import math
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

port, gazetteer = int(sys.argv[1]), sys.argv[2]
places = []
with open(gazetteer, encoding="utf-8") as f:
    for line in f:
        if line.strip():
            lat, lng, address = line.strip().split(";", 2)
            places.append((float(lat), float(lng), address))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/maps/api/geocode/xml":
            return self.send_error(404)
        query = parse_qs(url.query)
        words = query.get("address", [""])[0].replace(",", " ").lower().split()
        found = [p for p in places if all(w in p[2].lower() for w in words)] if words else []
        if "latlng" in query:
            here = [float(v) for v in query["latlng"][0].split(",")]
            found.sort(key=lambda p: math.hypot(p[0] - here[0], (p[1] - here[1]) * math.cos(math.radians(here[0]))))
        status = "INVALID_REQUEST" if not words else "OK" if found else "ZERO_RESULTS"
        body = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<GeocodeResponse>\n <status>%s</status>\n" % status
        for lat, lng, address in found:
            body += (" <result>\n  <formatted_address>%s</formatted_address>\n  <geometry>\n   <location>\n"
                     "    <lat>%.7f</lat>\n    <lng>%.7f</lng>\n   </location>\n  </geometry>\n </result>\n") % (escape(address), lat, lng)
        body = (body + "</GeocodeResponse>\n").encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/xml; charset=UTF-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


print("Adressdienst for MF.GeoViewer.ini: http://127.0.0.1:%d/maps/api/geocode/xml" % port, flush=True)
ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()

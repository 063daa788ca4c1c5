#!/usr/bin/env python3
# Stand-in for the licence server that LicenseUtility.License talks to, which these machines cannot
# reach. It always refuses: no trial, licence, transaction, purchase or unregistration, no limit date.
# It answers each path that the client asks for, in the form the client reads, with the email or
# licence id of the request, and says each path on its output. Clients reach it as their HTTP proxy.
# usage: license_server.py PORT
import http.server, json, sys, urllib.parse
from xml.sax.saxutils import escape, quoteattr

XML = '<?xml version="1.0" encoding="UTF-8"?>\n<response>%s</response>'


def answer(path):
    parts = [urllib.parse.unquote(p) for p in path.split("/")]
    what, who = parts[1:3], escape(parts[3]) if len(parts) > 3 else ""
    if what == ["users", "trial"]:
        return XML % ("<result><email>%s</email><msg>Trial refused</msg><limit></limit></result>" % who)
    if what == ["users", "check"]:
        return json.dumps({"license": parts[3], "status": "refused", "msg": "License refused"})
    if what in (["users", "transaction"], ["users", "infotop"]):
        return XML % ("<result><email>%s</email><msg>Refused</msg><status>refused</status></result>" % who)
    if what == ["users", "unregist"]:
        return XML % ('<result id=%s limit="" msg="Unregistration refused"/>' % quoteattr(parts[3]))
    if what == ["licenses", "show"]:
        return XML % ('<license email=%s limit=""/>' % quoteattr(parts[3]))
    return None


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = urllib.parse.urlsplit(self.path).path
        print(path, flush=True)
        body = answer(path)
        self.send_response(404 if body is None else 200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.end_headers()
        self.wfile.write((body or "").encode("utf-8"))


port = int(sys.argv[1])
server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
print("license server on http://127.0.0.1:%d/" % port, flush=True)
server.serve_forever()

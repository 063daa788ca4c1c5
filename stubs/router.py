#!/usr/bin/env python3
# Stand-in for a Wi-Fi router, a device these machines lack: it serves the web pages that the
# RouterReset classes drive, for one kind of router, on 127.0.0.1, and says each reboot or
# all-reset on its output.
# usage: router.py PORT W04|501HW|SELNONO ID PASSWORD
import http.cookies, http.server, secrets, sys, urllib.parse

port, kind, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
sessions = set()

SCRIPT = """<script>
function show(id) { document.getElementById(id).style.display = ''; }
function reset(next) {
  fetch('/reset', {method: 'POST'}).then(function () { setTimeout(next, 3000); });
}
</script>"""

# kind: (start page, login page, page after login, {page: html}, pages that need login)
KINDS = {
    "W04": ("/html/login.htm", "/html/login.htm", "/html/status.htm", {
        "/html/login.htm": """<form method="post" action="/login">
<input id="user_type" name="id"><input id="input_password" name="password" type="password">
<button id="login">ログイン</button></form>""",
        "/html/status.htm": "<p>ステータス</p>",
        "/html/reboot.htm": """<button id="button_reboot" onclick="show('wait'); setTimeout(function () { show('pop_confirm'); }, 1000);">再起動</button>
<p id="wait" style="display:none">お待ちください</p>
<button id="pop_confirm" style="display:none" onclick="reset(function () { location.href = '/html/login.htm'; });">OK</button>""",
    }, ("/html/status.htm", "/html/reboot.htm")),
    "501HW": ("/html/home.html", "/html/home.html", "/html/quicksetup.html", {
        "/html/home.html": """<a id="settings" href="#" onclick="show('pop_login'); return false;">設定</a>
<div id="pop_login" style="display:none"><form method="post" action="/login">
<input id="password" name="password" type="password"></form>
<a href="#" onclick="document.forms[0].submit(); return false;">ログイン</a></div>""",
        "/html/quicksetup.html": "<p>かんたん設定</p>",
        "/html/reboot.html": """<a id="button_reboot" href="#" onclick="show('pop_confirm'); return false;">再起動</a>
<div id="pop_confirm" style="display:none">
<a href="#" onclick="reset(function () { location.href = '/html/home.html'; }); return false;">はい</a>
<a href="#" onclick="document.getElementById('pop_confirm').style.display = 'none'; return false;">いいえ</a></div>""",
    }, ("/html/quicksetup.html", "/html/reboot.html")),
    "SELNONO": ("/index.html#home", "/index.html#login", "/index.html#setting", {
        "/index.html": """<div id="main"></div>
<script>
var screens = {
  home: '<p>ホーム</p>',
  login: '<form method="post" action="/login"><input id="txtPwd" name="password" type="password"><button id="btnLogin">ログイン</button></form>',
  setting: '<p>設定</p>',
  restore_sbm: '<input type="button" value="オールリセット" onclick="screen(\\'confirm\\')">',
  confirm: '<p>オールリセットしますか？</p><button id="yesbtn" onclick="screen(\\'wait\\'); reset(function () { screen(\\'done\\'); });">はい</button>',
  wait: '<p>リセット中</p>',
  done: '<p>完了しました</p><button id="okbtn" onclick="location.hash = \\'home\\';">OK</button>'
};
function screen(name) { document.getElementById('main').innerHTML = screens[name] || ''; }
function route() {
  var name = location.hash.substring(1) || 'home';
  if (name != 'setting' && name != 'restore_sbm') { screen(name); return; }
  fetch('/session').then(function (r) { if (r.ok) screen(name); else location.replace('#login'); });
}
window.onhashchange = route;
route();
</script>""",
    }, ()),
}
start, login_page, after_login, pages, protected = KINDS[kind]


class Handler(http.server.BaseHTTPRequestHandler):
    def logged_in(self):
        cookie = http.cookies.SimpleCookie(self.headers.get("Cookie") or "").get("session")
        return cookie is not None and cookie.value in sessions

    def send(self, status, body=b"", location=None, cookie=None):
        self.send_response(status)
        if location:
            self.send_header("Location", location)
        if cookie:
            self.send_header("Set-Cookie", "session=%s; Path=/" % cookie)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = self.path.split("?")[0]
        if path == "/":
            self.send(302, location=start)
        elif path == "/session":
            self.send(200 if self.logged_in() else 403)
        elif path not in pages:
            self.send(404)
        elif path in protected and not self.logged_in():
            self.send(302, location=login_page)
        else:
            page = '<!DOCTYPE html><html><head><meta charset="utf-8">%s</head><body>%s</body></html>'
            self.send(200, (page % (SCRIPT, pages[path])).encode("utf-8"))

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = urllib.parse.parse_qs(self.rfile.read(length).decode("utf-8"))
        if self.path == "/login":
            if form.get("password") == [password] and form.get("id", [user]) == [user]:
                session = secrets.token_hex(8)
                sessions.add(session)
                self.send(303, location=after_login, cookie=session)
            else:
                self.send(204)
        elif self.path == "/reset" and self.logged_in():
            sessions.clear()
            print("all-reset" if kind == "SELNONO" else "reboot", flush=True)
            self.send(200)
        else:
            self.send(403)


server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
print("router %s on http://127.0.0.1:%d/" % (kind, port), flush=True)
server.serve_forever()

# Stand-in for the raw file host that the updater downloads from (set UPDATER_RAW_URL to http://127.0.0.1:PORT).
# Usage: python3 stubs/host.py PORT FOLDER. A GET answers with the file of FOLDER that the path's last segment names, else 404.
import http.server, os, sys


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = os.path.join(sys.argv[2], os.path.basename(self.path))
        if not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()

#!/usr/bin/env python3
# Stand-in for the app's three web hosts, reached as an HTTP proxy (see with-servers):
# stream-portal.example (token; licence check, always "no licence"), tvlists.example (demo list),
# videos.example (clips, with byte ranges). Prints its port; logs requests only if SERVERS_LOG is set.
# The clips in data/video were made once (ffmpeg 5.1, bash, from the project's root) with:
#   cd stubs/servers/data/video
#   V="-c:v libx264 -preset veryslow -crf 40 -g 50 -pix_fmt yuv420p"; A="-c:a aac -b:a 8k -ac 1"
#   src() { echo "-f lavfi -i testsrc=s=160x90:r=5:d=20 -f lavfi -i sine=f=$1:r=8000:d=20"; }
#   mp4() { ffmpeg -y $(src $2) $V $A -movflags +faststart "$1.mp4"; }
#   mp4 "Video 2" 440; mp4 "Video 3" 550; mp4 fav 330
#   ts() { ffmpeg -y $(src $2) $V $A -pat_period 2 -sdt_period 10 -muxdelay 2 "$1.ts"; }
#   ts "Sport 1" 660; ts "Live 1" 770; ts "Live 2" 880
#   for i in 1 2 3; do ffmpeg -y -f lavfi -i sine=f=${i}00:r=8000:d=20 -c:a libmp3lame -b:a 8k "Radio $i.mp3"; done
#   printf '1\n00:00:01,000 --> 00:00:05,000\nFirst line\n\n2\n00:00:08,000 --> 00:00:12,000\nSecond line\n\n3\n00:00:14,000 --> 00:00:18,000\nThird line\n' >/tmp/c.srt
#   ffmpeg -y $(src 440) -f lavfi -i sine=f=880:r=8000:d=20 -i /tmp/c.srt -map 0 -map 1 -map 2 -map 3 $V $A -c:s mov_text \
#    -metadata:s:a:0 language=eng -metadata:s:a:0 handler_name=English -metadata:s:a:1 language=deu -metadata:s:a:1 handler_name=Deutsch \
#    -metadata:s:s:0 language=eng -metadata:s:s:0 handler_name=English -movflags +faststart "Cinema 1.mp4"
import os, re, secrets, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'data')
TYPES = {'.mp4': 'video/mp4', '.ts': 'video/mp2t', '.mp3': 'audio/mpeg', '.m3u': 'audio/x-mpegurl'}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        if os.environ.get('SERVERS_LOG'):
            super().log_message(*args)

    def do_HEAD(self):
        self.do_GET(True)

    def do_GET(self, head=False):
        url = urllib.parse.urlsplit(self.path)
        host = url.hostname or self.headers.get('Host', '').split(':')[0].lower()
        path = urllib.parse.unquote(url.path)
        if host == 'stream-portal.example' and path == '/token':
            return self.send(200, secrets.token_hex(16).encode(), head)
        if host == 'stream-portal.example' and path.startswith('/getMacData/'):
            # Never a licence: every address gets the demo-list answer.
            return self.send(200, b'http://tvlists.example/demo.m3u', head)
        if host == 'tvlists.example' and path == '/demo.m3u':
            return self.file(os.path.join(DATA, 'demo.m3u'), head)
        name = path[len('/video/'):]
        if host == 'videos.example' and path.startswith('/video/') and name == os.path.basename(name):
            return self.file(os.path.join(DATA, 'video', name), head)
        self.send(404, b'Not found', head)

    def file(self, fn, head):
        if not os.path.isfile(fn):
            return self.send(404, b'Not found', head)
        with open(fn, 'rb') as f:
            data = f.read()
        size, ctype = len(data), TYPES.get(os.path.splitext(fn)[1], 'application/octet-stream')
        r = self.headers.get('Range')
        if not r:
            return self.send(200, data, head, ctype, Accept_Ranges='bytes')
        m = re.fullmatch(r'bytes=(\d*)-(\d*)', r.strip())
        start, end = -1, size - 1
        if m and m[1]:
            start, end = int(m[1]), min(int(m[2]), size - 1) if m[2] else size - 1
        elif m and m[2]:
            start = max(0, size - int(m[2]))  # suffix: the last N bytes
        if start < 0 or start > end:
            return self.send(416, b'', head, ctype, Content_Range=f'bytes */{size}')
        self.send(206, data[start:end + 1], head, ctype, Accept_Ranges='bytes',
                  Content_Range=f'bytes {start}-{end}/{size}')

    def send(self, code, body, head, ctype='text/plain', **headers):
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        for k, v in headers.items():
            self.send_header(k.replace('_', '-'), v)
        self.end_headers()
        if not head:
            self.wfile.write(body)


class Server(ThreadingHTTPServer):
    def handle_error(self, request, address):
        if not isinstance(sys.exc_info()[1], OSError):  # clients hanging up mid-transfer are normal
            super().handle_error(request, address)


if __name__ == '__main__':
    server = Server(('127.0.0.1', 0), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()

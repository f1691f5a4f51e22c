#!/usr/bin/env bash
# The end-to-end test host, as root: a network namespace behind a veth pair, with an HTTP server
# in it, and the traffic that the monitor is to classify.
#   testhost.sh up        the host pulse-host (198.51.100.2) behind pulse0 (198.51.100.1)
#   testhost.sh traffic   a video, a burst of game traffic and a slow download by curl
#   testhost.sh udp       the burst of game traffic alone
#   testhost.sh down      removes the host and its server
#   testhost.sh lone-up   a namespace pulse-lone whose only device is pulse3 (198.51.100.200), for
#                         a monitor that runs there beside its own stand-in
#   testhost.sh lone-down removes it
set -eu
NS=pulse-host HOST_IP=198.51.100.1 NS_IP=198.51.100.2
in_ns() { ip netns exec "$NS" "$@"; }

case "$1" in
up)
  ip netns add "$NS"
  ip link add pulse0 type veth peer name pulse1 netns "$NS"
  ip addr add "$HOST_IP/24" dev pulse0
  ip link set pulse0 up
  in_ns ip addr add "$NS_IP/24" dev pulse1
  in_ns ip link set pulse1 up
  in_ns ip link set lo up
  # Replies start "HTTP/1.1 200" and end when the server closes; /video.mp4 is video, /slow
  # answers after 3 seconds.
  in_ns python3 -c '
import http.server, time
class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    def do_GET(self):
        video = self.path == "/video.mp4"
        if self.path == "/slow":
            time.sleep(3)
        body = b"v" * 300000 if video else b"p" * 50000
        self.send_response(200)
        self.send_header("Content-Type", "video/mp4" if video else "text/html")
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)
    def log_message(self, *args):
        pass
http.server.ThreadingHTTPServer(("'"$NS_IP"'", 80), Handler).serve_forever()
' > /dev/null 2>&1 &
  for _ in $(seq 50); do curl -s -o /dev/null "http://$NS_IP/" && exit 0; sleep 0.1; done
  echo "the test host's server did not start" >&2; exit 1
  ;;
udp)
  # 20 datagrams of 1000 bytes (1042 on the wire) from the game port range.
  in_ns python3 -c '
import socket
s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
s.bind(("'"$NS_IP"'", 27015))
for _ in range(20):
    s.sendto(b"g" * 1000, ("'"$HOST_IP"'", 9999))
'
  ;;
traffic)
  curl -s -o /dev/null "http://$NS_IP/video.mp4"
  bash "$0" udp
  curl -s -o /dev/null "http://$NS_IP/slow"
  ;;
down)
  ip netns pids "$NS" 2>/dev/null | xargs -r kill
  ip netns del "$NS" 2>/dev/null || true
  ip link del pulse0 2>/dev/null || true
  ;;
lone-up)
  ip netns add pulse-lone
  ip link add pulse2 type veth peer name pulse3 netns pulse-lone
  ip link set pulse2 up
  ip netns exec pulse-lone ip addr add 198.51.100.200/24 dev pulse3
  ip netns exec pulse-lone ip link set lo up
  ip netns exec pulse-lone ip link set pulse3 up
  ;;
lone-down)
  ip netns pids pulse-lone 2>/dev/null | xargs -r kill
  ip netns del pulse-lone 2>/dev/null || true
  ip link del pulse2 2>/dev/null || true
  ;;
esac

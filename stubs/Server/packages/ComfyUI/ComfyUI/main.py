# Stand-in for ComfyUI's main.py: serves the web folder (workflows are copied into web/workflow) on --port;
# --auto-launch opens that page in the browser once it listens.
import argparse, functools, http.server, os, webbrowser

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8188)
parser.add_argument("--auto-launch", action="store_true")
args = parser.parse_args()
web = os.path.join(os.path.dirname(os.path.abspath(__file__)), "web")
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=web)
server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), handler)
if args.auto_launch:
    webbrowser.open(f"http://127.0.0.1:{args.port}")
server.serve_forever()

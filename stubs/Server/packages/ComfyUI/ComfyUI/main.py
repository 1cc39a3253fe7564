# Stand-in for ComfyUI's main.py: serves the web folder (workflows are copied into web/workflow) on --port.
import argparse, functools, http.server, os

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8188)
web = os.path.join(os.path.dirname(os.path.abspath(__file__)), "web")
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=web)
http.server.ThreadingHTTPServer(("127.0.0.1", parser.parse_args().port), handler).serve_forever()

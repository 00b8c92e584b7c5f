#!/usr/bin/env python3
"""A stand-in for the logistics tracking web service, not the service itself: it answers the
JSON POST that the Get jobs send from a JSON data file that maps each bill number (bno) to its
record under WLXXModel's property names. The file is read afresh for each request.

    python3 stubs/tracking.py [--port 8081] DATA.json

A known bno answers {"code":200,"data":[record],"msg":...}; an unknown one a code other than 200
with msg 单号信息不存在 and no data. The answer is gzip-compressed where the request allows it.
"""
import argparse
import gzip
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            bno = json.loads(body.decode("utf-8")).get("bno")
        except (ValueError, AttributeError):
            bno = None
        with open(self.server.data_file, encoding="utf-8") as f:
            records = json.load(f)
        if bno in records:
            answer = {"code": 200, "data": [records[bno]], "msg": "查询成功"}
        else:
            answer = {"code": 404, "msg": "单号信息不存在"}
        data = json.dumps(answer, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        if "gzip" in self.headers.get("Accept-Encoding", ""):
            data = gzip.compress(data)
            self.send_header("Content-Encoding", "gzip")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description="tracking service stand-in")
    parser.add_argument("--port", type=int, default=8081)
    parser.add_argument("data")
    options = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
    server.data_file = options.data
    print("tracking stand-in listening on 127.0.0.1:%d, data from %s" % (options.port, options.data), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

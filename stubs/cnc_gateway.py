#!/usr/bin/env python3
"""Stand-in for the CNC gateway that runtime_cmd talks to (a server that commands machines).

It listens on a loopback port and serves a local folder as the machines' program memory: a
FolderPath such as //CNC_MEM/ or TNC:\\demo\\ maps to a folder under --root. It answers the four
requests runtime_cmd sends (GET_nc_mem_list, GET_nc_mem_code, UPLOAD_nc_mem, DEL_nc_mem), one
reply per connection, then closes.

    python3 stubs/cnc_gateway.py --port 9701 --root DIR [--key pmc]
"""
import argparse
import os
import socketserver
import time
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

ERR_KEY, ERR_MISSING, ERR_REQUEST = "1", "2", "3"


def local_folder(root, folder_path):
    parts = folder_path.replace("\\", "/").replace(":", "/").split("/")
    return os.path.join(root, *[p for p in parts if p not in ("", ".", "..")])


def answer(root, key, request):
    doc = ET.fromstring(request)
    api = doc.findtext("API", "")
    para = doc.find("Para")
    if doc.findtext("ConnKey") != key or (api in ("UPLOAD_nc_mem", "DEL_nc_mem") and doc.findtext("Pwd") != key):
        return "<ErrCode>%s</ErrCode>" % ERR_KEY
    folder = local_folder(root, para.findtext("FolderPath", ""))
    name = os.path.basename(para.findtext("NcName", "") or "")
    path = os.path.join(folder, name)
    if api == "GET_nc_mem_list":
        if not os.path.isdir(folder):
            return "<ErrCode>%s</ErrCode>" % ERR_MISSING
        items = []
        for entry in sorted(os.listdir(folder)):
            st = os.stat(os.path.join(folder, entry))
            is_dir = os.path.isdir(os.path.join(folder, entry))
            items.append("<NcList><NcName>%s</NcName><Size>%d</Size><DateTime>%s</DateTime><Remark></Remark><FD>%s</FD></NcList>" % (
                escape(entry), 0 if is_dir else st.st_size,
                time.strftime("%Y-%m-%d %H:%M:%S", time.localtime(st.st_mtime)), "folder" if is_dir else "file"))
        return "<ErrCode>0</ErrCode>" + "".join(items)
    if api == "GET_nc_mem_code":
        if not os.path.isfile(path):
            return "<ErrCode>%s</ErrCode>" % ERR_MISSING
        with open(path, encoding="utf-8") as f:
            return "<ErrCode>0</ErrCode><NcCode>%s</NcCode>" % escape(f.read())
    if api == "UPLOAD_nc_mem":
        if not name or not os.path.isdir(folder):
            return "<ErrCode>%s</ErrCode>" % ERR_MISSING
        with open(path, "w", encoding="utf-8") as f:
            f.write(para.findtext("NcCode", ""))
        return "<ErrCode>0</ErrCode>"
    if api == "DEL_nc_mem":
        if not os.path.isfile(path):
            return "<ErrCode>%s</ErrCode>" % ERR_MISSING
        os.remove(path)
        return "<ErrCode>0</ErrCode>"
    return "<ErrCode>%s</ErrCode>" % ERR_REQUEST


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        data = b""
        while b"</CNC>" not in data:
            chunk = self.request.recv(65536)
            if not chunk:
                return
            data += chunk
        try:
            body = answer(self.server.root, self.server.key, data.decode("utf-8"))
        except ET.ParseError:
            body = "<ErrCode>%s</ErrCode>" % ERR_REQUEST
        self.request.sendall(("<CNC>" + body + "</CNC>").encode("utf-8"))


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=9701)
    parser.add_argument("--root", required=True)
    parser.add_argument("--key", default="pmc")
    args = parser.parse_args()
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    with socketserver.ThreadingTCPServer(("127.0.0.1", args.port), Handler) as server:
        server.root, server.key = args.root, args.key
        server.serve_forever()


if __name__ == "__main__":
    main()

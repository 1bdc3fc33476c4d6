#!/usr/bin/python3
"""替身：矿权型检测的核查服务器（WebService ImportAlvorio 和 FTP 服务器），只在 127.0.0.1 上。

端口取自 src/ImportAlvorio/App.config，FTP 用户和密码取自 ClsCommon.cs。
FTP 由 pyftpdlib 提供，根目录是命令行给出的数据目录；WebService 是 SOAP 1.1，
替身的核查只比较上传文件的 MD5，通过时结果包就是收到的文件。

用法：python3 stubs/server.py 数据目录 [命令 参数…]
给出命令时，服务器启动后运行该命令（环境变量 ALVORIO_DATA 为数据目录），命令结束后服务器停止。
"""
import base64
import hashlib
import logging
import os
import re
import subprocess
import sys
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse
from xml.sax.saxutils import escape, quoteattr

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

NS = "http://tempuri.org/"
ROOT = os.path.abspath(sys.argv[1])
SRC = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "ImportAlvorio")
SETTINGS = {e.get("key"): e.get("value") for e in ET.parse(os.path.join(SRC, "App.config")).iter("add")}
with open(os.path.join(SRC, "ClsCommon.cs"), encoding="utf-8") as f:
    COMMON = f.read()

records = {}  # 编号 -> 登记的文件


def CheckGc_Data(guid, fileName, suoHao, md5):
    if not suoHao:
        return "NOSUOHAO"
    for r in records.values():
        if r["suoHao"] == suoHao and r["md5"] == md5:
            return "#GUID#" + r["id"]
    records[guid] = dict(id=guid, FileName=fileName, suoHao=suoHao, md5=md5, IsResult="0", FileGuid="", XNMC="")
    return ""


def UploadGCXX(guid, fileName, date, suoHao, md5):
    path = os.path.join(ROOT, date, guid, guid)
    if guid not in records or not os.path.isfile(path):
        return "没有收到文件" + date + "/" + guid
    with open(path, "rb") as f:
        if hashlib.md5(f.read()).hexdigest().upper() != md5:
            records[guid]["IsResult"] = "2"
            return ""
    name, ext = os.path.splitext(fileName)
    records[guid].update(IsResult="1", FileGuid=path, XNMC=name + "结果" + ext)
    return ""


def GetGcList(suoHao):
    if not suoHao:
        return ""
    keys = ("id", "FileGuid", "FileName", "IsResult", "XNMC")
    items = "".join("<item %s ManualScore=\"\"/>" % " ".join("%s=%s" % (k, quoteattr(r[k])) for k in keys)
                    for r in records.values() if r["suoHao"] == suoHao)
    return "<result>" + items + "</result>"


def DownLoadGc_Data(id):
    with open(records[id]["FileGuid"], "rb") as f:
        return base64.b64encode(f.read()).decode()


CALLS = {f.__name__: f for f in (CheckGc_Data, UploadGCXX, GetGcList, DownLoadGc_Data)}


class Soap(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def do_POST(self):
        body = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"])))
        call = body.find("{http://schemas.xmlsoap.org/soap/envelope/}Body")[0]
        name = call.tag.split("}")[1]
        result = CALLS[name](*[arg.text or "" for arg in call])
        answer = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">'
                  '<soap:Body><{0}Response xmlns="{1}"><{0}Result>{2}</{0}Result></{0}Response></soap:Body></soap:Envelope>'
                  ).format(name, NS, escape(result)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


logging.basicConfig(level=logging.WARNING)
authorizer = DummyAuthorizer()
authorizer.add_user(re.search(r'ftpusername = "(.*)";', COMMON).group(1),
                    re.search(r'ftpPassword = "(.*)";', COMMON).group(1), ROOT, perm="elradfmw")
FTPHandler.authorizer = authorizer
ftp = FTPServer(("127.0.0.1", urlparse(SETTINGS["FTPIP"]).port), FTPHandler)
web = HTTPServer(("127.0.0.1", urlparse(SETTINGS["ImportAlvorio.ImportAlvorio"]).port), Soap)
threading.Thread(target=web.serve_forever, daemon=True).start()
if len(sys.argv) > 2:
    threading.Thread(target=ftp.serve_forever, daemon=True).start()
    sys.exit(subprocess.call(sys.argv[2:], env=dict(os.environ, ALVORIO_DATA=ROOT)))
ftp.serve_forever()

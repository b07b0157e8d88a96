#!/usr/bin/env python3
"""pyftpdlib's FTP server for the tests and README; given a certificate, with explicit TLS (what
ftp_cmd -s speaks).

    /usr/bin/python3 tests/ftp_server.py PORT DIR USER PASS [CERT.pem]
CERT.pem holds the certificate and its key (openssl req -x509 -nodes -newkey rsa:2048 ...).
pyftpdlib holds back a failed login's answer for 3 s by default, as long as ftp_cmd's request
timeout; here it answers at once, so a wrong password gets the server's refusal.
"""
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, TLS_FTPHandler
from pyftpdlib.servers import FTPServer

port, folder, user, password = sys.argv[1:5]
handler = TLS_FTPHandler if len(sys.argv) > 5 else FTPHandler
if len(sys.argv) > 5:
    handler.certfile = sys.argv[5]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, folder, perm="elradfmwMT")
handler.authorizer = authorizer
handler.auth_failed_timeout = 0
FTPServer(("127.0.0.1", int(port)), handler).serve_forever()

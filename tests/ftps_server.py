#!/usr/bin/env python3
"""pyftpdlib's FTP server with explicit TLS (what ftp_cmd -s speaks), for the tests and README.

    /usr/bin/python3 tests/ftps_server.py PORT DIR USER PASS CERT.pem
CERT.pem holds the certificate and its key (openssl req -x509 -nodes -newkey rsa:2048 ...).
"""
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import TLS_FTPHandler
from pyftpdlib.servers import FTPServer

port, folder, user, password, cert = sys.argv[1:6]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, folder, perm="elradfmwMT")
TLS_FTPHandler.certfile = cert
TLS_FTPHandler.authorizer = authorizer
FTPServer(("127.0.0.1", int(port)), TLS_FTPHandler).serve_forever()

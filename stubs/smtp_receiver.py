#!/usr/bin/env python3
"""Stand-in for an SMTP mail server (the product sends mail through SendEmailHelper / System.Net.Mail.SmtpClient;
no mail server can be had on this machine).

Listens on 127.0.0.1, speaks enough SMTP for SmtpClient (EHLO/HELO, AUTH LOGIN/PLAIN accepted with any
credentials, MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT) and writes each message it receives, as sent,
to a file NNNN-<time>.eml in the mail folder, after two header lines naming the envelope sender and recipients.

Usage: smtp_receiver.py [PORT [FOLDER]]   (else $CALSAREX_SMTP_PORT or 2525, $CALSAREX_MAIL_DIR or ./mail)
"""
import itertools
import os
import socketserver
import sys
import time

PORT = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("CALSAREX_SMTP_PORT", "2525"))
FOLDER = sys.argv[2] if len(sys.argv) > 2 else os.environ.get("CALSAREX_MAIL_DIR", "mail")
counter = itertools.count(1)


class Session(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write(line.encode() + b"\r\n")

    def handle(self):
        sender, rcpts, auth = None, [], None
        self.reply("220 127.0.0.1 ESMTP calsarex smtp_receiver")
        for raw in self.rfile:
            line = raw.decode("utf-8", "replace").rstrip("\r\n")
            if auth:  # a line of an AUTH exchange
                auth = "LOGIN-PASS" if auth == "LOGIN-USER" else None
                self.reply("334 UGFzc3dvcmQ6" if auth else "235 2.7.0 Authentication successful")
                continue
            verb, _, arg = line.partition(" ")
            verb = verb.upper()
            if verb == "EHLO":
                self.reply("250-127.0.0.1")
                self.reply("250-AUTH LOGIN PLAIN")
                self.reply("250 8BITMIME")
            elif verb == "HELO":
                self.reply("250 127.0.0.1")
            elif verb == "AUTH":
                mech, _, initial = arg.partition(" ")
                mech = mech.upper()
                if mech == "PLAIN":
                    if initial:
                        self.reply("235 2.7.0 Authentication successful")
                    else:
                        auth = "PLAIN"
                        self.reply("334 ")
                elif mech == "LOGIN":
                    auth = "LOGIN-PASS" if initial else "LOGIN-USER"
                    self.reply("334 UGFzc3dvcmQ6" if initial else "334 VXNlcm5hbWU6")
                else:
                    self.reply("504 5.5.4 Unrecognized authentication type")
            elif verb == "MAIL":
                sender, rcpts = arg.split(":", 1)[-1].strip(), []
                self.reply("250 2.1.0 OK")
            elif verb == "RCPT":
                if sender is None:
                    self.reply("503 5.5.1 MAIL first")
                else:
                    rcpts.append(arg.split(":", 1)[-1].strip())
                    self.reply("250 2.1.5 OK")
            elif verb == "DATA":
                if not rcpts:
                    self.reply("503 5.5.1 RCPT first")
                    continue
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                body = []
                for data in self.rfile:
                    if data.rstrip(b"\r\n") == b".":
                        break
                    body.append(data[1:] if data.startswith(b"..") else data)
                self.save(sender, rcpts, b"".join(body))
                sender, rcpts = None, []
                self.reply("250 2.0.0 OK queued")
            elif verb == "RSET":
                sender, rcpts = None, []
                self.reply("250 2.0.0 OK")
            elif verb == "NOOP":
                self.reply("250 2.0.0 OK")
            elif verb == "QUIT":
                self.reply("221 2.0.0 Bye")
                break
            else:
                self.reply("502 5.5.2 Command not recognized")

    def save(self, sender, rcpts, message):
        name = "%04d-%s" % (next(counter), time.strftime("%Y%m%d%H%M%S"))
        path = os.path.join(FOLDER, name)
        head = "X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (sender, ", ".join(rcpts))
        with open(path + ".tmp", "wb") as f:
            f.write(head.encode() + message)
        os.rename(path + ".tmp", path + ".eml")  # a reader sees only whole messages


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    os.makedirs(FOLDER, exist_ok=True)
    with Server(("127.0.0.1", PORT), Session) as server:
        server.serve_forever()

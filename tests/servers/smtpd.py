# The SMTP test server: aiosmtpd on 127.0.0.1:25 with STARTTLS (the certificate and key given), AUTH
# PLAIN/LOGIN for test/secret, answers to
# VRFY and EXPN, a refused recipient (refused@...), and each message saved as a .eml file in the
# folder given, behind X-Envelope-From and X-Envelope-To lines.
import os, ssl, sys, time, uuid
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import SMTP, AuthResult, LoginPassword, syntax

folder = sys.argv[1]
tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(sys.argv[2], sys.argv[3])

class Mailbox:
    async def handle_RCPT(self, server, session, envelope, address, options):
        if address.startswith("refused@"):
            return "550 5.1.1 <%s>: Recipient address rejected" % address
        envelope.rcpt_tos.append(address)
        return "250 OK"

    async def handle_DATA(self, server, session, envelope):
        head = "X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))
        with open(os.path.join(folder, uuid.uuid4().hex + ".eml"), "wb") as f:
            f.write(head.encode() + envelope.original_content)
        return "250 OK saved"

class TestSMTP(SMTP):
    @syntax("VRFY <address>")
    async def smtp_VRFY(self, arg):
        await self.push("250 Test User <%s>" % arg.strip("<>"))

    @syntax("EXPN <list>")
    async def smtp_EXPN(self, arg):
        await self.push("250-Ann <ann@example.com>")
        await self.push("250 Bob <bob@example.com>")

class TestController(Controller):
    def factory(self):
        return TestSMTP(self.handler, **self.SMTP_kwargs)

def authenticate(server, session, envelope, mechanism, auth_data):
    ok = isinstance(auth_data, LoginPassword) and auth_data.login == b"test" and auth_data.password == b"secret"
    return AuthResult(success=ok, handled=False)

TestController(Mailbox(), hostname="127.0.0.1", port=25, authenticator=authenticate, auth_require_tls=False, tls_context=tls).start()
while True:
    time.sleep(3600)

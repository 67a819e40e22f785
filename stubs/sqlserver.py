#!/usr/bin/env python3
# Stand-in for SQL Server: speaks as much TDS (encryption off) as System.Data.SqlClient needs, and runs
# each batch's SQL on one in-memory SQLite database that lasts as long as this process.
# Usage: python3 stubs/sqlserver.py [PORT]   (listens on 127.0.0.1, port 1433 by default)
import socketserver, sqlite3, struct, sys, threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
lock = threading.Lock()


def text(s, size=1):  # B_VARCHAR (size 1) or US_VARCHAR (size 2): length in characters, then UTF-16LE
    return len(s).to_bytes(size, 'little') + s.encode('utf-16-le')


def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def result(cur, more):
    rows = cur.fetchall()
    kinds = []
    for i in range(len(cur.description)):
        seen = {type(r[i]) for r in rows if r[i] is not None}
        kinds.append(int if seen == {int} else float if seen and seen <= {int, float} else str)
    out = struct.pack('<BH', 0x81, len(kinds))
    for kind, col in zip(kinds, cur.description):
        info = {int: b'\x26\x04', float: b'\x6D\x08'}.get(kind, b'\xE7\x40\x1F' + COLLATION)
        out += struct.pack('<IH', 0, 1) + info + text(col[0][:128])
    for row in rows:
        out += b'\xD1'
        for kind, v in zip(kinds, row):
            if v is None:
                out += b'\xFF\xFF' if kind is str else b'\x00'
            elif kind is int:
                out += struct.pack('<Bi', 4, v)
            elif kind is float:
                out += struct.pack('<Bd', 8, v)
            else:
                v = str(v).encode('utf-16-le')
                out += struct.pack('<H', len(v)) + v
    return out + done(0x10 | more, len(rows))


def batch(sql):
    statements, part = [], ''
    for piece in sql.split(';'):
        part += piece + ';'
        if sqlite3.complete_statement(part):
            if part.strip(' \t\r\n;'):
                statements.append(part)
            part = ''
    out = b''
    with lock:
        for i, statement in enumerate(statements):
            more = 1 if i < len(statements) - 1 else 0
            try:
                cur = db.execute(statement)
            except sqlite3.Error as e:
                error = struct.pack('<iBB', 50000, 1, 16) + text(str(e), 2) + text('sqlite') + text('') + struct.pack('<i', 1)
                return out + struct.pack('<BH', 0xAA, len(error)) + error + done(2)
            out += result(cur, more) if cur.description else done(0x10 * (cur.rowcount >= 0) | more, max(cur.rowcount, 0))
    return out or done(0)


class Session(socketserver.BaseRequestHandler):
    def read(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def send(self, payload):
        for i, at in enumerate(range(0, len(payload), 4088)):
            last = at + 4088 >= len(payload)
            part = payload[at:at + 4088]
            self.request.sendall(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, (i + 1) % 256, 0) + part)

    def handle(self):
        try:
            while True:
                message, status = b'', 0
                while not status & 1:
                    kind, status, length = struct.unpack('>BBH', self.read(4))
                    self.read(4)
                    message += self.read(length - 8)
                if kind == 0x12:  # PRELOGIN: VERSION, then ENCRYPTION = not supported
                    self.send(b'\x00\x00\x0B\x00\x06\x01\x00\x11\x00\x01\xFF' + bytes([16, 0, 0, 0, 0, 0]) + b'\x02')
                elif kind == 0x10:  # LOGIN7
                    ack = b'\x01\x74\x00\x00\x04' + text('sqlite') + bytes([16, 0, 0, 0])
                    self.send(b'\xE3\x08\x00\x07\x05' + COLLATION + b'\x00' + struct.pack('<BH', 0xAD, len(ack)) + ack + done(0))
                elif kind == 0x01:  # SQL batch: skip ALL_HEADERS
                    skip = struct.unpack('<I', message[:4])[0]
                    self.send(batch(message[skip:].decode('utf-16-le')))
        except (EOFError, ConnectionError):
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == '__main__':
    Server(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 1433), Session).serve_forever()

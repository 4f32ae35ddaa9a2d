#!/usr/bin/env python3
"""Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 for what DAL calls.

It loads a T-SQL schema file (tables and stored procedures), keeps each procedure's body and runs it on
SQLite in the file given, after the few word swaps that T-SQL to SQLite needs. It takes PRELOGIN
(no encryption), LOGIN7 and stored-procedure RPC with int and string parameters; it answers with a
result set for a SELECT, row counts for the rest, and an error for an unknown procedure.
Usage: tds_server.py SCHEMA.sql DATA.sqlite [PORT]
"""
import re, socketserver, sqlite3, struct, sys

SWAPS = [(r"\bINT IDENTITY\(1,1\)", "INTEGER"), (r"\(MAX\)", ""), (r"\bSCOPE_IDENTITY\(\)", "last_insert_rowid()"),
         (r"\bCREATE TABLE\b", "CREATE TABLE IF NOT EXISTS")]
COMMANDS = {"SELECT": 0xC1, "INSERT": 0xC3, "DELETE": 0xC4, "UPDATE": 0xC5}


def sqlite_text(tsql):
    for pattern, repl in SWAPS:
        tsql = re.sub(pattern, repl, tsql, flags=re.I)
    return tsql


def load_schema(path, db):
    procs = {}
    for batch in re.split(r"^\s*GO\s*$", open(path).read(), flags=re.M | re.I):
        proc = re.search(r"CREATE\s+PROC(?:EDURE)?\s+(\w+)(.*?)\bAS\s+BEGIN\b(.*)\bEND\b", batch, re.S | re.I)
        if proc:
            procs[proc.group(1).lower()] = [s.strip() for s in sqlite_text(proc.group(3)).split(";") if s.strip()]
        elif batch.strip():
            db.executescript(sqlite_text(batch))
    return procs


def us_varchar(text, size=2):
    return (struct.pack("<B", len(text)) if size == 1 else struct.pack("<H", len(text))) + text.encode("utf-16-le")


def done(token, status, command, count):
    return struct.pack("<BHHQ", token, status, command, count)


def column(value):
    """TYPE_INFO and the value bytes of one result column: bigint or nvarchar(4000)."""
    if isinstance(value, str) or (value is None):
        data = b"\xff\xff" if value is None else struct.pack("<H", len(value) * 2) + value.encode("utf-16-le")
        return b"\xe7\x40\x1f\x09\x04\xd0\x00\x34", data
    return b"\x26\x08", struct.pack("<Bq", 8, int(value))


class Handler(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, payload = None, b""
        while True:
            header = self.recv_exact(8)
            if not header:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.recv_exact(length - 8)
            if status & 0x01:
                return kind, payload

    def recv_exact(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return b""
            data += chunk
        return data

    def send(self, payload):
        chunks = [payload[i:i + 4088] for i in range(0, len(payload), 4088)] or [b""]
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 1 if last else 0, len(chunk) + 8, 0, i + 1, 0) + chunk)

    def handle(self):
        db = sqlite3.connect(self.server.data_file, isolation_level=None)
        while True:
            kind, payload = self.read_message()
            if kind is None:
                return
            if kind == 0x12:  # PRELOGIN: version, then encryption not supported
                self.send(b"\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff" + b"\x10\x00\x00\x00\x00\x00" + b"\x02")
            elif kind == 0x10:  # LOGIN7: collation, login acknowledgement, done
                ack = b"\x01\x74\x00\x00\x04" + us_varchar("tds_server", 1) + b"\x10\x00\x00\x00"
                self.send(b"\xe3\x08\x00\x07\x05\x09\x04\xd0\x00\x34\x00"
                          + b"\xad" + struct.pack("<H", len(ack)) + ack + done(0xFD, 0, 0, 0))
            elif kind == 0x03:
                self.send(self.rpc(db, payload))
            else:
                self.send(self.error(f"tds_server takes stored-procedure calls only, not packet type {kind}", 50000))

    def rpc(self, db, payload):
        pos = struct.unpack_from("<I", payload)[0]  # ALL_HEADERS
        n = struct.unpack_from("<H", payload, pos)[0]
        name = payload[pos + 2:pos + 2 + n * 2].decode("utf-16-le")
        pos += 2 + n * 2 + 2
        params = {}
        while pos < len(payload):
            n = payload[pos]
            key = payload[pos + 1:pos + 1 + n * 2].decode("utf-16-le").lstrip("@")
            pos += 1 + n * 2 + 1
            params[key], pos = self.value(payload, pos)
        body = self.server.procs.get(name.split(".")[-1].strip("[]").lower())
        if body is None:
            return self.error(f"Could not find stored procedure '{name}'.", 2812)
        out = b""
        try:
            for statement in body:
                cursor = db.execute(statement, params)
                command = COMMANDS.get(statement.split()[0].upper(), 0)
                if cursor.description:
                    rows = cursor.fetchall()
                    first = rows[0] if rows else [None] * len(cursor.description)
                    out += b"\x81" + struct.pack("<H", len(first))
                    for value, desc in zip(first, cursor.description):
                        out += b"\x00\x00\x00\x00\x09\x00" + column(value)[0] + us_varchar(desc[0], 1)
                    for row in rows:
                        out += b"\xd1" + b"".join(column(v)[1] for v in row)
                    count = len(rows)
                else:
                    count = cursor.rowcount
                out += done(0xFF, 0x11, command, count)
        except sqlite3.Error as e:
            return out + self.error(str(e), 50000)
        return out + done(0xFE, 0, 0, 0)

    def value(self, payload, pos):
        kind = payload[pos]
        if kind == 0x26:  # INTN
            n = payload[pos + 2]
            return int.from_bytes(payload[pos + 3:pos + 3 + n], "little", signed=True) if n else None, pos + 3 + n
        if kind == 0xE7:  # NVARCHAR, with collation; MAX comes in PLP chunks
            size = struct.unpack_from("<H", payload, pos + 1)[0]
            pos += 8
            if size != 0xFFFF:
                n = struct.unpack_from("<H", payload, pos)[0]
                return (None if n == 0xFFFF else payload[pos + 2:pos + 2 + n].decode("utf-16-le")), pos + 2 + (n % 0xFFFF)
            if struct.unpack_from("<Q", payload, pos)[0] == 0xFFFFFFFFFFFFFFFF:
                return None, pos + 8
            pos, data = pos + 8, b""
            while True:
                n = struct.unpack_from("<I", payload, pos)[0]
                data, pos = data + payload[pos + 4:pos + 4 + n], pos + 4 + n
                if n == 0:
                    return data.decode("utf-16-le"), pos
        raise ValueError(f"tds_server: parameter type 0x{kind:02x} is not taken")

    def error(self, message, number):
        body = struct.pack("<IBB", number, 1, 16) + us_varchar(message) + us_varchar("tds_server", 1) + us_varchar("", 1)
        return b"\xaa" + struct.pack("<H", len(body) + 4) + body + struct.pack("<I", 1) + done(0xFE, 0x02, 0, 0)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True


if __name__ == "__main__":
    server = Server(("127.0.0.1", int(sys.argv[3]) if len(sys.argv) > 3 else 14330), Handler)
    server.data_file = sys.argv[2]
    server.procs = load_schema(sys.argv[1], sqlite3.connect(server.data_file, isolation_level=None))
    server.serve_forever()

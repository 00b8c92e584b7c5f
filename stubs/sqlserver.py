#!/usr/bin/env python3
"""A stand-in for SQL Server, not SQL Server: it speaks just enough TDS for
System.Data.SqlClient (pre-login without encryption, login, SQL batches, sp_executesql with
nvarchar and int values, transactions, pooled connection resets) and hands the SQL on to SQLite,
after turning the T-SQL that the project uses into SQLite's (isnull, newid(), getdate(), dbo.
names, identity columns, CREATE FUNCTION ... RETURN (select ...) as a scalar function).

    python3 stubs/sqlserver.py [--port 1433] [--data DIR] [SCRIPT.sql ...]

Each database that a login names (Initial Catalog) is the SQLite file DIR/NAME.sqlite, made on
first use and then given the scripts, batch by batch at their GO lines.
"""
import argparse
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import threading
import uuid

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
CURCMD = {"select": 0xC1, "insert": 0xC3, "delete": 0xC4, "update": 0xC5}
PLP_NULL = 0xFFFFFFFFFFFFFFFF

options = None
create_lock = threading.Lock()
functions = {}  # database file -> {name: (parameter names, body)}, for every connection to it


# ---- T-SQL to SQLite ---------------------------------------------------------------------

LITERAL = re.compile(r"('(?:[^']|'')*'|--[^\n]*)")  # literals and comments
REWRITES = [
    (re.compile(r"\bdbo\.", re.I), ""),
    (re.compile(r"\bisnull\s*\(", re.I), "ifnull("),
    (re.compile(r"\b\w+\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+not\s+null)?(\s+primary\s+key)?", re.I),
     "integer primary key autoincrement"),
    (re.compile(r"(?<![\w@])N$"), ""),  # N'...' before a literal
]
FUNCTION = re.compile(r"^\s*create\s+function\s+(?:dbo\.)?(\w+)\s*\((.*?)\)\s*returns\s+\w+(?:\s*\([^)]*\))?"
                      r"\s+as\s+begin\s+return\s*(.*?)\s*end\s*;?\s*$", re.I | re.S)


def translate(sql):
    """Splits the SQL into statements at semicolons outside literals, each rewritten for SQLite."""
    statements, current = [], ""
    for i, part in enumerate(LITERAL.split(sql)):
        if i % 2:
            current += "" if part.startswith("--") else part
            continue
        for pattern, replacement in REWRITES:
            part = pattern.sub(replacement, part)
        pieces = part.split(";")
        current += pieces[0]
        for piece in pieces[1:]:
            statements.append(current)
            current = piece
    statements.append(current)
    return [s for s in statements if s.strip()]


# ---- the database ------------------------------------------------------------------------

def open_database(name):
    path = os.path.join(options.data, re.sub(r"[^\w.-]", "_", name or "master") + ".sqlite")
    with create_lock:
        new = not os.path.exists(path)
        db = Database(path)
        try:
            for script in options.scripts if new else []:
                with open(script, encoding="utf-8-sig") as f:
                    for batch in re.split(r"^\s*GO\s*$", f.read(), flags=re.I | re.M):
                        if batch.strip():
                            for _ in db.run(batch, {}):
                                pass
        except (OSError, sqlite3.Error):
            db.conn.close()
            for suffix in ("", "-wal", "-shm"):
                if os.path.exists(path + suffix):
                    os.remove(path + suffix)
            raise
    return db


class Database:
    def __init__(self, path):
        self.path = path
        self.conn = sqlite3.connect(path, timeout=30, isolation_level=None, check_same_thread=False)
        self.conn.execute("pragma journal_mode=wal")
        self.conn.create_function("newid", 0, lambda: str(uuid.uuid4()).upper())
        self.conn.create_function(
            "getdate", 0, lambda: datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S.%f")[:-3])
        self.conn.execute("create table if not exists __functions (name text primary key, params text, body text)")
        known = functions.setdefault(path, {})
        for name, params, body in self.conn.execute("select name, params, body from __functions"):
            known[name] = (params.split(","), body)
        self.registered = set()

    def register_functions(self):
        for name, (params, body) in list(functions[self.path].items()):
            if name not in self.registered:
                sql = translate("select " + body)[0]

                def call(*args, sql=sql, params=params):
                    row = self.conn.execute(sql, dict(zip(params, args))).fetchone()
                    return row[0] if row else None
                self.conn.create_function(name, len(params), call)
                self.registered.add(name)

    def run(self, sql, params):
        """Runs a batch, yielding (columns, rows, curcmd, count) for each statement done: columns is
        None but for a result set, count None where no rows are counted. Raises sqlite3.Error on
        the first statement that fails."""
        match = FUNCTION.match(re.sub(r"--[^\n]*", "", sql))
        if match:
            name, names = match.group(1), re.findall(r"@(\w+)", match.group(2))
            self.conn.execute("insert or replace into __functions values (?, ?, ?)",
                              (name, ",".join(names), match.group(3)))
            functions[self.path][name] = (names, match.group(3))
            self.register_functions()
            yield None, None, 0, None
            return
        self.register_functions()
        for statement in translate(sql):
            cursor = self.conn.execute(statement, params)
            if cursor.description:
                rows = cursor.fetchall()
                yield [d[0] for d in cursor.description], rows, CURCMD["select"], len(rows)
            else:
                word = statement.split(None, 1)[0].lower()
                yield None, None, CURCMD.get(word, 0), cursor.rowcount if word in CURCMD else None


# ---- TDS ---------------------------------------------------------------------------------

def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


def b_varbyte(data):
    return bytes([len(data)]) + data


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def envchange(kind, new, old):
    return token(0xE3, bytes([kind]) + new + old)


def done(kind, status, curcmd, count):
    return struct.pack("<BHHQ", kind, status, curcmd, count)


def error(message):
    return token(0xAA, struct.pack("<iBB", 50000, 1, 16) + us_varchar(message) + b_varchar("sqlite")
                 + b_varchar("") + struct.pack("<i", 1))


def column_kind(values):
    present = [v for v in values if v is not None]
    if present and all(isinstance(v, int) for v in present):
        return "int"
    if present and all(isinstance(v, (int, float)) for v in present):
        return "float"
    return "text"


def result_set(columns, rows):
    kinds = [column_kind([row[i] for row in rows]) for i in range(len(columns))]
    out = bytearray(b"\x81" + struct.pack("<H", len(columns)))
    for name, kind in zip(columns, kinds):
        out += struct.pack("<IH", 0, 0x0001)
        out += {"int": b"\x26\x08", "float": b"\x6d\x08"}.get(kind, b"\xe7\xff\xff" + COLLATION)
        out += b_varchar(name)
    for row in rows:
        out += b"\xd1"
        for value, kind in zip(row, kinds):
            if kind != "text":
                out += b"\x00" if value is None else b"\x08" + struct.pack("<q" if kind == "int" else "<d", value)
            elif value is None:
                out += struct.pack("<Q", PLP_NULL)
            else:
                data = str(value).encode("utf-16-le")
                out += struct.pack("<Q", len(data)) + (struct.pack("<I", len(data)) + data if data else b"")
                out += struct.pack("<I", 0)
    return bytes(out)


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def plp(self):
        if self.unpack("<Q") == PLP_NULL:
            return None
        data = b""
        while True:
            size = self.unpack("<I")
            if not size:
                return data
            data += self.take(size)

    def parameter(self):
        name = self.take(self.unpack("<B") * 2).decode("utf-16-le")
        self.take(1)  # status flags
        kind = self.unpack("<B")
        if kind == 0x26:  # INTN
            self.take(1)
            data = self.take(self.unpack("<B"))
            return name, int.from_bytes(data, "little", signed=True) if data else None
        if kind in (0xE7, 0xEF, 0xA7, 0xAF):  # nvarchar, nchar, varchar, char
            size = self.unpack("<H")
            self.take(5)  # collation
            if size == 0xFFFF:
                data = self.plp()
            else:
                length = self.unpack("<H")
                data = None if length == 0xFFFF else self.take(length)
            if data is None:
                return name, None
            return name, data.decode("utf-16-le" if kind in (0xE7, 0xEF) else "utf-8")
        raise sqlite3.NotSupportedError("parameter type 0x%02X is not supported by the stand-in" % kind)


class Handler(socketserver.BaseRequestHandler):
    def setup(self):
        self.packet_size = 4096
        self.db = None
        self.transaction = 0

    def receive(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def read_message(self):
        data, first = b"", None
        while True:
            header = self.receive(8)
            if header is None:
                return None
            kind, status, length = struct.unpack(">BBH", header[:4])
            first = status if first is None else first
            body = self.receive(length - 8)
            if body is None:
                return None
            data += body
            if status & 0x01:
                return kind, first, data

    def send(self, payload):
        size, number = self.packet_size - 8, 1
        for start in range(0, max(len(payload), 1), size):
            chunk = payload[start:start + size]
            last = start + size >= len(payload)
            self.request.sendall(struct.pack(">BBHHBB", 4, 1 if last else 0, len(chunk) + 8, 0, number % 256, 0))
            self.request.sendall(chunk)
            number += 1

    def handle(self):
        while True:
            message = self.read_message()
            if message is None:
                break
            kind, status, data = message
            if status & 0x08 and self.db and self.db.conn.in_transaction:  # pooled connection reset
                self.db.conn.execute("rollback")
            handler = {18: self.prelogin, 16: self.login, 1: self.batch, 3: self.rpc, 14: self.transaction_request,
                       6: lambda data: done(DONE, DONE_ATTN, 0, 0)}.get(kind)
            if handler is None:
                break
            self.send(handler(data))
        if self.db:
            self.db.conn.close()

    def prelogin(self, data):
        values = [(0, bytes([16, 0, 0x10, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (4, b"\x00")]
        head, body = b"", b""
        for option, value in values:
            head += struct.pack(">BHH", option, len(values) * 5 + 1 + len(body), len(value))
            body += value
        return head + b"\xff" + body

    def login(self, data):
        requested = struct.unpack_from("<I", data, 8)[0]
        offset, length = struct.unpack_from("<HH", data, 68)
        name = data[offset:offset + length * 2].decode("utf-16-le") or "master"
        try:
            self.db = open_database(name)
        except (OSError, sqlite3.Error) as e:
            return error("database %s: %s" % (name, e)) + done(DONE, DONE_ERROR, 0, 0)
        ack = token(0xAD, b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("SQL Server stand-in") + bytes([16, 0, 0, 0]))
        reply = (envchange(1, b_varchar(name), b_varchar("master")) + envchange(7, b_varbyte(COLLATION), b"\x00")
                 + envchange(2, b_varchar("us_english"), b_varchar("")) + ack
                 + envchange(4, b_varchar(str(requested)), b_varchar(str(self.packet_size)))
                 + done(DONE, 0, 0, 0))
        self.packet_size = requested
        return reply

    def execute(self, sql, params, done_kind):
        """The tokens of a batch, each statement closed by a done_kind token with DONE_MORE."""
        out = []
        try:
            for columns, rows, curcmd, count in self.db.run(sql, params):
                if columns is not None:
                    out.append(result_set(columns, rows))
                status = DONE_MORE | (DONE_COUNT if count is not None else 0)
                out.append(done(done_kind, status, curcmd, count or 0))
            return b"".join(out), 0
        except (sqlite3.Error, ValueError) as e:
            return b"".join(out) + error(str(e)), DONE_ERROR

    def batch(self, data):
        sql = data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le")
        tokens, status = self.execute(sql, {}, DONE)
        return tokens + done(DONE, status, 0, 0)

    def rpc(self, data):
        reader = Reader(data, struct.unpack_from("<I", data)[0])
        length = reader.unpack("<H")
        procedure = reader.unpack("<H") if length == 0xFFFF else reader.take(length * 2).decode("utf-16-le")
        reader.take(2)  # option flags
        try:
            if procedure not in (10, "sp_executesql"):
                raise sqlite3.NotSupportedError("procedure %s is not supported by the stand-in" % procedure)
            parameters = []
            while reader.pos < len(data):
                parameters.append(reader.parameter())
        except sqlite3.Error as e:
            return error(str(e)) + done(DONEPROC, DONE_ERROR, 0, 0)
        values = {name.lstrip("@"): value for name, value in parameters[2:]}
        tokens, status = self.execute(parameters[0][1], values, DONEINPROC)
        return tokens + b"\x79" + struct.pack("<i", 0) + done(DONEPROC, status, 0, 0)

    def transaction_request(self, data):
        reader = Reader(data, struct.unpack_from("<I", data)[0])
        request = reader.unpack("<H")
        descriptor = struct.pack("<Q", self.transaction)
        if request == 5:  # begin
            self.db.conn.execute("begin")
            self.transaction += 1
            change = envchange(8, b_varbyte(struct.pack("<Q", self.transaction)), b"\x00")
        elif request in (7, 8):  # commit, rollback
            if self.db.conn.in_transaction:
                self.db.conn.execute("commit" if request == 7 else "rollback")
            change = envchange(2 + request, b"\x00", b_varbyte(descriptor))
        else:
            return error("transaction request %d is not supported by the stand-in" % request) \
                + done(DONE, DONE_ERROR, 0, 0)
        return change + done(DONE, 0, 0, 0)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    global options
    parser = argparse.ArgumentParser(description="SQL Server stand-in over SQLite")
    parser.add_argument("--port", type=int, default=1433)
    parser.add_argument("--data", default="sqlserver-data")
    parser.add_argument("scripts", nargs="*")
    options = parser.parse_args()
    os.makedirs(options.data, exist_ok=True)
    with Server(("127.0.0.1", options.port), Handler) as server:
        print("SQL Server stand-in listening on 127.0.0.1:%d, data in %s" % (options.port, options.data), flush=True)
        server.serve_forever()


if __name__ == "__main__":
    main()

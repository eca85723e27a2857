# A stand-in for the restaurant's SQL Server: answers System.Data.SqlClient over TDS 7.4
# (no TLS) by handing the SQL text to SQLite. Standard library only.
# Usage: python3 server.py PORT DBFILE   (DBFILE is created from schema.sql if missing;
# TDS_STANDIN_DEBUG=1 logs each statement to stderr)
import os, re, signal, socketserver, sqlite3, struct, sys, uuid
from datetime import datetime, timedelta

HERE = os.path.dirname(os.path.abspath(__file__))
COLL = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
BASE = datetime(1900, 1, 1)
DEBUG = bool(os.environ.get('TDS_STANDIN_DEBUG'))
DBFILE = None

def bvar(s):   # B_VARCHAR
    b = s.encode('utf-16le'); return bytes([len(b) // 2]) + b

def usvar(s):  # US_VARCHAR
    b = s.encode('utf-16le'); return struct.pack('<H', len(b) // 2) + b

def token(tok, body): return bytes([tok]) + struct.pack('<H', len(body)) + body
def envchange(kind, new, old): return token(0xE3, bytes([kind]) + bvar(new) + bvar(old))
def done(status=0, curcmd=0, count=0, tok=0xFD): return struct.pack('<BHHQ', tok, status, curcmd, count)

def error(msg, number=50000):
    return token(0xAA, struct.pack('<iBB', number, 1, 16) + usvar(msg[:2000]) +
                 bvar('sqlstandin') + bvar('') + struct.pack('<i', 1))

# ---- result columns: type inferred from the Python values SQLite returned ----
DT_RE = re.compile(r'(\d{4})-(\d\d)-(\d\d)(?:[ T](\d\d):(\d\d):(\d\d)(?:\.(\d{1,7}))?)?$')

def parse_dt(s):
    m = DT_RE.match(s)
    if not m: return None
    y, mo, d, h, mi, se, f = m.groups()
    try:
        return datetime(int(y), int(mo), int(d), int(h or 0), int(mi or 0), int(se or 0),
                        int((f or '0').ljust(6, '0')[:6]))
    except ValueError:
        return None

def enc_datetime(dt):
    delta = dt - BASE
    days, ticks = delta.days, round((delta.seconds + delta.microseconds / 1e6) * 300)
    if ticks >= 25920000: days, ticks = days + 1, ticks - 25920000
    return b'\x08' + struct.pack('<iI', days, ticks)

def plp(data):  # NVARCHAR(MAX)/VARBINARY(MAX) value, only used past 8000 bytes
    return struct.pack('<Q', len(data)) + struct.pack('<I', len(data)) + data + b'\0\0\0\0'

def varlen_column(tinfo, datas):
    if max((len(d) for d in datas if d is not None), default=0) > 8000:
        return tinfo(0xFFFF), [b'\xff' * 8 if d is None else plp(d) for d in datas]
    return tinfo(8000), [b'\xff\xff' if d is None else struct.pack('<H', len(d)) + d for d in datas]

def column(values):
    """-> (TYPE_INFO bytes, list of encoded cells)"""
    kinds = {type(v) for v in values if v is not None}
    if kinds == {int}:
        size = 4 if all(-2**31 <= v < 2**31 for v in values if v is not None) else 8
        fmt = '<i' if size == 4 else '<q'
        return bytes([0x26, size]), [b'\0' if v is None else bytes([size]) + struct.pack(fmt, v) for v in values]
    if kinds and kinds <= {int, float}:
        return b'\x6d\x08', [b'\0' if v is None else b'\x08' + struct.pack('<d', v) for v in values]
    if kinds == {bytes}:
        return varlen_column(lambda n: b'\xa5' + struct.pack('<H', n), values)
    if kinds == {str}:
        dts = [None if v is None else parse_dt(v) for v in values]
        if all(d is not None for d, v in zip(dts, values) if v is not None):
            return b'\x6f\x08', [b'\0' if d is None else enc_datetime(d) for d in dts]
    datas = [None if v is None else str(v).encode('utf-16le') for v in values]
    return varlen_column(lambda n: b'\xe7' + struct.pack('<H', n) + COLL, datas)

def result_set(names, rows):
    cols = [column(list(c)) for c in (zip(*rows) if rows else [[] for _ in names])]
    meta = struct.pack('<H', len(names)) + b''.join(
        struct.pack('<IH', 0, 1) + ti + bvar(n[:128]) for n, (ti, _) in zip(names, cols))
    cells = [c for _, c in cols]
    return b'\x81' + meta + b''.join(b'\xd1' + b''.join(c[i] for c in cells) for i in range(len(rows)))

# ---- RPC parameter values -> Python ----
FIXED = {0x30: 1, 0x32: 1, 0x34: 2, 0x38: 4, 0x7F: 8, 0x3B: 4, 0x3E: 8, 0x3A: 4, 0x3D: 8, 0x3C: 8, 0x7A: 4}
FIXED_AS = {0x30: 0x26, 0x32: 0x68, 0x34: 0x26, 0x38: 0x26, 0x7F: 0x26, 0x3B: 0x6D, 0x3E: 0x6D,
            0x3A: 0x6F, 0x3D: 0x6F, 0x3C: 0x6E, 0x7A: 0x6E}
NCHARS, CHARS, BINS = (0xE7, 0xEF, 0x63), (0xA7, 0xAF, 0x23), (0xA5, 0xAD, 0x22)

def fmt_dt(dt):
    s = dt.strftime('%Y-%m-%d %H:%M:%S')
    return s + '.%03d' % (dt.microsecond // 1000) if dt.microsecond else s

def time_of(raw, scale):  # TIME(n) bytes -> timedelta
    return timedelta(microseconds=int.from_bytes(raw, 'little') * 10 ** 6 // 10 ** scale)

def decode(t, raw, scale):
    if t in (0x26, 0x68): return int.from_bytes(raw, 'little', signed=True)
    if t == 0x6D: return struct.unpack('<f' if len(raw) == 4 else '<d', raw)[0]
    if t == 0x6E:
        v = struct.unpack('<i', raw)[0] if len(raw) == 4 else (struct.unpack('<i', raw[:4])[0] << 32) + struct.unpack('<I', raw[4:])[0]
        return v / 10000
    if t == 0x6F:
        if len(raw) == 4:
            d, m = struct.unpack('<HH', raw); return fmt_dt(BASE + timedelta(days=d, minutes=m))
        d, ticks = struct.unpack('<iI', raw)
        return fmt_dt(BASE + timedelta(days=d, milliseconds=round(ticks * 10 / 3)))
    if t in (0x6A, 0x6C):
        v = int.from_bytes(raw[1:], 'little') * (1 if raw[0] else -1)
        return v / 10 ** scale if scale else v
    if t == 0x24: return str(uuid.UUID(bytes_le=raw)).upper()
    if t == 0x28: return (datetime(1, 1, 1) + timedelta(days=int.from_bytes(raw, 'little'))).strftime('%Y-%m-%d')
    if t == 0x29: return fmt_dt(datetime(1900, 1, 1) + time_of(raw, scale))[11:]
    if t in (0x2A, 0x2B):
        n = len(raw) - (5 if t == 0x2B else 3)
        return fmt_dt(datetime(1, 1, 1) + timedelta(days=int.from_bytes(raw[n:n + 3], 'little')) + time_of(raw[:n], scale))
    if t in NCHARS: return raw.decode('utf-16le')
    if t in CHARS: return raw.decode('cp1252', 'replace')
    if t in BINS: return bytes(raw)
    raise ValueError('unsupported parameter type 0x%02X' % t)

def read_param(buf, p):
    n = buf[p]; name = buf[p + 1:p + 1 + 2 * n].decode('utf-16le'); p += 2 + 2 * n  # name, status
    t = buf[p]; p += 1; scale = 0
    if t in FIXED:
        return name, decode(FIXED_AS[t], buf[p:p + FIXED[t]], 0), p + FIXED[t]
    if t in (0x26, 0x68, 0x6D, 0x6E, 0x6F, 0x24): p += 1
    elif t in (0x6A, 0x6C): scale = buf[p + 2]; p += 3
    elif t in (0x29, 0x2A, 0x2B): scale = buf[p]; p += 1
    elif t in NCHARS + CHARS + BINS:
        big = t in (0x63, 0x23, 0x22)
        maxlen = struct.unpack_from('<I' if big else '<H', buf, p)[0]; p += 4 if big else 2
        if t not in BINS: p += 5  # collation
        if big or maxlen != 0xFFFF:
            fmt, null = ('<I', 0xFFFFFFFF) if big else ('<H', 0xFFFF)
            ln = struct.unpack_from(fmt, buf, p)[0]; p += struct.calcsize(fmt)
            if ln == null: return name, None, p
            return name, decode(t, buf[p:p + ln], 0), p + ln
        total = struct.unpack_from('<Q', buf, p)[0]; p += 8  # PLP chunks
        if total == 0xFFFFFFFFFFFFFFFF: return name, None, p
        data = b''
        while True:
            ln = struct.unpack_from('<I', buf, p)[0]; p += 4
            if not ln: return name, decode(t, data, 0), p
            data += buf[p:p + ln]; p += ln
    elif t != 0x28:
        raise ValueError('unsupported parameter type 0x%02X' % t)
    ln = buf[p]; p += 1
    return name, (decode(t, buf[p:p + ln], scale) if ln else None), p + ln

class Params(dict):  # T-SQL names are case-insensitive
    def __missing__(self, key):
        for k, v in self.items():
            if k.lower() == key.lower(): return v
        raise KeyError(key)

# ---- SQL handling ----
GLOBALS = {'VERSION': "'Microsoft SQL Server (SQLite stand-in)'", 'SPID': '51', 'TRANCOUNT': '0',
           'ROWCOUNT': 'changes()', 'IDENTITY': 'last_insert_rowid()', 'SERVERNAME': "'sqlstandin'"}
IGNORED = re.compile(r'\s*(SET|USE)\s', re.I)
CURCMD = {'SELECT': 0xC1, 'INSERT': 0xC3, 'DELETE': 0xC4, 'UPDATE': 0xC5}

def translate(sql):
    sql = re.sub(r'@@(\w+)', lambda m: GLOBALS.get(m.group(1).upper(), 'NULL'), sql)
    sql = re.sub(r'(?i)\bSCOPE_IDENTITY\(\)', 'last_insert_rowid()', sql)
    sql = re.sub(r'(?i)\bISNULL\s*\(', 'IFNULL(', sql)  # ISNULL is an operator in SQLite
    return re.sub(r"(?<![\w'])[Nn]'", "'", sql)  # N'text' -> 'text'

def statements(sql):
    buf = ''
    for part in sql.split(';'):
        buf += part + ';'
        if sqlite3.complete_statement(buf):
            if buf.strip(' \t\r\n;'): yield buf
            buf = ''
    if buf.strip(' \t\r\n;'): yield buf[:-1]

class Handler(socketserver.BaseRequestHandler):
    def setup(self):
        self.size, self.db = 4096, None

    def recv_exact(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk: raise ConnectionError('closed')
            data += chunk
        return data

    def recv_msg(self):
        data = b''
        while True:
            typ, status, length = struct.unpack('>BBH', self.recv_exact(8)[:4])
            data += self.recv_exact(length - 8)
            if status & 1: return typ, data

    def send(self, payload):
        step, pid = self.size - 8, 1
        for i in range(0, max(len(payload), 1), step):
            last = i + step >= len(payload)
            chunk = payload[i:i + step]
            self.request.sendall(struct.pack('>BBHHBB', 4, 1 if last else 0, len(chunk) + 8, 0, pid & 255, 0) + chunk)
            pid += 1

    def handle(self):
        try:
            while True:
                typ, data = self.recv_msg()
                if typ == 18: self.send(self.prelogin())
                elif typ == 16: self.send(self.login(data))
                elif typ == 6: self.send(done(0x20))  # attention ack
                elif typ in (1, 3):
                    data = data[struct.unpack_from('<I', data)[0]:]  # skip ALL_HEADERS
                    try:
                        self.send(self.batch(data.decode('utf-16le')) if typ == 1 else self.rpc(data))
                    except (ValueError, IndexError, struct.error) as e:
                        self.send(error('stand-in could not read request: %s' % e) + done(2))
                else:
                    self.send(error('request type %d not supported by the stand-in' % typ) + done(2))
        except (ConnectionError, OSError):
            pass
        finally:
            if self.db: self.db.close()

    def prelogin(self):
        opts = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
        off, head, body = 5 * len(opts) + 1, b'', b''
        for k, v in opts:
            head += struct.pack('>BHH', k, off + len(body), len(v)); body += v
        return head + b'\xff' + body

    def login(self, data):
        self.size = min(max(struct.unpack_from('<I', data, 8)[0] or 4096, 512), 32767)
        off, n = struct.unpack_from('<HH', data, 68)
        dbname = data[off:off + 2 * n].decode('utf-16le') or 'master'
        self.db = sqlite3.connect(':memory:', isolation_level=None, timeout=15, check_same_thread=False)
        self.db.execute('ATTACH DATABASE ? AS dbo', (DBFILE,))
        self.db.create_function('GETDATE', 0, lambda: datetime.now().strftime('%Y-%m-%d %H:%M:%S'))
        ack = token(0xAD, b'\x01' + bytes([0x74, 0, 0, 4]) + bvar('Microsoft SQL Server') + bytes([15, 0, 0x07, 0xD0]))
        return (envchange(1, dbname, 'master') + token(0xE3, b'\x07\x05' + COLL + b'\x00') +
                envchange(2, 'us_english', '') + envchange(4, str(self.size), '4096') + ack + done())

    def execute(self, sql, params, in_proc):
        """Tokens for each statement; returns (payload, ok)."""
        out, stmts = b'', list(statements(sql))
        tok = 0xFF if in_proc else 0xFD
        for i, stmt in enumerate(stmts):
            more = 1 if in_proc or i < len(stmts) - 1 else 0
            if DEBUG: print('SQL:', stmt.strip(), params or '', file=sys.stderr)
            if IGNORED.match(stmt):
                out += done(more, 0, 0, tok); continue
            try:
                cur = self.db.execute(translate(stmt), params)
                if cur.description:
                    rows = cur.fetchall()
                    out += result_set([d[0] for d in cur.description], rows) + done(more | 0x10, 0xC1, len(rows), tok)
                else:
                    verb = CURCMD.get(stmt.split(None, 1)[0].upper(), 0)
                    n = cur.rowcount
                    out += done(more | (0x10 if n >= 0 else 0), verb, max(n, 0), tok)
            except (sqlite3.Error, sqlite3.Warning, ValueError, OverflowError) as e:
                return out + error(str(e)) + done(more | 2, 0, 0, tok), False
        return out, True

    def batch(self, sql):
        out, ok = self.execute(sql, (), False)
        return out or done()

    def rpc(self, buf):
        n = struct.unpack_from('<H', buf)[0]; p = 2
        if n == 0xFFFF: proc = struct.unpack_from('<H', buf, 2)[0]; p = 4
        else: proc = buf[2:2 + 2 * n].decode('utf-16le'); p += 2 * n
        p += 2  # option flags
        params = []
        while p < len(buf):
            name, value, p = read_param(buf, p); params.append((name, value))
        if proc not in (10, 'sp_executesql') or not params:
            return error("Could not find stored procedure '%s'." % proc, 2812) + done(2, tok=0xFE)
        sql = params[0][1] or ''
        decl = re.findall(r'@(\w+)', params[1][1] or '') if len(params) > 1 else []
        bound = Params()
        for i, (name, value) in enumerate(params[2:]):
            key = name.lstrip('@') or (decl[i] if i < len(decl) else 'p%d' % i)
            bound[key] = value
        out, ok = self.execute(sql, bound, True)
        return out + b'\x79' + struct.pack('<i', 0 if ok else -6) + done(0 if ok else 2, 0xE0, 0, 0xFE)

class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True

def main():
    global DBFILE
    if len(sys.argv) != 3: sys.exit('usage: server.py PORT DBFILE')
    DBFILE = os.path.abspath(sys.argv[2])
    if not os.path.exists(DBFILE):  # build aside, then rename: never a half-made DBFILE
        tmp = '%s.%d.tmp' % (DBFILE, os.getpid())
        with open(os.path.join(HERE, 'schema.sql'), encoding='utf-8') as f, sqlite3.connect(tmp) as db:
            db.executescript(f.read())
        db.close()
        os.replace(tmp, DBFILE)
    for sig in (signal.SIGTERM, signal.SIGINT):  # SIGINT too: it is ignored in background jobs
        signal.signal(sig, lambda *a: sys.exit(0))
    with Server(('127.0.0.1', int(sys.argv[1])), Handler) as srv:
        print('SQL Server stand-in on 127.0.0.1:%s, db %s' % (sys.argv[1], sys.argv[2]), file=sys.stderr, flush=True)
        srv.serve_forever()

if __name__ == '__main__':
    main()

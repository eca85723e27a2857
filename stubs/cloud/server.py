# Stand-in for the cloud's Thrift service (CloudService in cloud.thrift), for local testing.
#
#   python3 server.py PORT DATAFOLDER [--dates BRANCH:YYYY-MM-DD,...]
#
# Run it with Debian's python3, which has python3-thriftpy 0.3.9 (not a pyenv python).
# Serves 127.0.0.1:PORT, binary protocol, buffered transport, a thread per connection.
# Every call appends one JSON line to DATAFOLDER/calls.jsonl; submitFile blocks are
# written into DATAFOLDER/files/<fileName>.
# getbusinessDateByBranch hands out each queued date once: from --dates and from lines
# "BRANCH YYYY-MM-DD" appended to DATAFOLDER/dates.txt (re-read on every call).
# To make the next call fail, write "error" (TApplicationException reply), "timeout"
# (TimedOutException) or "reject" (the upload is refused: synBigData, synCuData and synDData
# return 0), optionally followed by a method name to fail only the next call of that method,
# into DATAFOLDER/fail_next; it is removed when used and that call is recorded as
# {"method": ..., "failed": "error"|"timeout"|"reject"} instead of its usual line
# (an unknown method is recorded as {"method": ..., "failed": "unknown method"}).
import datetime, json, os, sys, threading
import thriftpy
from thriftpy.rpc import make_server
from thriftpy.thrift import TApplicationException, TProcessor

cloud = thriftpy.load(os.path.join(os.path.dirname(os.path.abspath(__file__)), "cloud.thrift"),
                      module_name="cloud_thrift")
port, folder = int(sys.argv[1]), sys.argv[2]
queued = []
if "--dates" in sys.argv:
    for item in sys.argv[sys.argv.index("--dates") + 1].split(","):
        if ":" in item:
            queued.append(tuple(s.strip() for s in item.split(":", 1)))
os.makedirs(os.path.join(folder, "files"), exist_ok=True)
lock, served = threading.Lock(), set()


def header(h):
    return None if h is None else {"branchid": h.branchid, "business": h.business, "date": h.date}


def record(method, **fields):
    fields = dict(method=method, **fields)
    with lock:
        with open(os.path.join(folder, "calls.jsonl"), "a", encoding="utf-8") as f:
            f.write(json.dumps(fields, ensure_ascii=False) + "\n")
            f.flush()


def fail_next(method):
    path = os.path.join(folder, "fail_next")
    with lock:
        if not os.path.exists(path):
            return
        with open(path) as f:
            kind, _, only = f.read().strip().partition(" ")
        if only and only != method:
            return
        os.remove(path)
    record(method, failed=kind)
    if kind == "reject":
        return True
    if kind == "timeout":
        raise cloud.TimedOutException()
    raise RuntimeError("fail_next requested a failure in " + method)


class Handler(object):
    def synBigData(self, h, data):
        record("synBigData", header=header(h), keys=data and data.keys, values=data and data.values)
        return 1

    def synCuData(self, h, data):
        record("synCuData", header=header(h), keys=data and data.keys, values=data and data.values)
        return 1

    def synDData(self, h, ids):
        record("synDData", header=header(h), ids=ids)
        return 1

    def heartBeat(self, branchid, time):
        record("heartBeat", branchid=branchid, time=time)

    def CloudServertime(self):
        record("CloudServertime")
        return datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S")

    def getbusinessDateByBranch(self, branchid):
        with lock:
            pending = list(queued)
            path = os.path.join(folder, "dates.txt")
            if os.path.exists(path):
                with open(path, encoding="utf-8") as f:
                    pending += [tuple(line.split()[:2]) for line in f if len(line.split()) >= 2]
            dates = []
            for b, d in pending:
                if b == branchid and (b, d) not in served:
                    served.add((b, d))
                    dates.append(d)
        record("getbusinessDateByBranch", branchid=branchid, dates=dates)
        return dates

    def submitFile(self, h, fileName, fileSize, block):
        content = block.content or b""
        if isinstance(content, str):  # thriftpy hands back binary that is valid UTF-8 as str
            content = content.encode("utf-8")
        record("submitFile", header=header(h), fileName=fileName, fileSize=fileSize,
               offset=block.offset, length=block.length)
        name = os.path.basename((fileName or "").replace("\\", "/")) or "unnamed"
        path = os.path.join(folder, "files", name)
        with lock:
            with open(path, "r+b" if os.path.exists(path) else "wb") as f:
                f.seek(block.offset or 0)
                f.write(content[:block.length] if block.length is not None else content)


class Processor(TProcessor):
    # Like thriftpy's, but an unexpected error in a handler goes back to the client as a
    # TApplicationException (INTERNAL_ERROR) instead of dropping the connection.
    def process(self, iprot, oprot):
        api, seqid, result, call = self.process_in(iprot)
        if isinstance(result, TApplicationException):
            record(api, failed="unknown method")
        else:
            try:
                result.success = 0 if fail_next(api) else call()
            except cloud.TimedOutException as e:
                result.te = e
            except Exception as e:
                result = TApplicationException(TApplicationException.INTERNAL_ERROR, repr(e))
        if isinstance(result, TApplicationException):
            return self.send_exception(oprot, api, result, seqid)
        self.send_result(oprot, api, result, seqid)


server = make_server(cloud.CloudService, Handler(), "127.0.0.1", port, client_timeout=None)
server.processor = Processor(cloud.CloudService, Handler())
server.daemon = True
print("cloud stand-in listening on 127.0.0.1:%d, data in %s" % (port, folder), flush=True)
try:
    server.serve()
except KeyboardInterrupt:
    pass

# IDL of the cloud's Thrift service (CloudService) as the tray program calls it; the cloud
# stand-in (server.py) serves it. Written from the callers in com/lannezo/thrift.
struct Header { 1: string branchid, 2: string business, 3: string date }
struct SynData { 1: list<string> keys, 2: list<list<string>> values }
struct FileBlock { 1: binary content, 2: i64 offset, 3: i32 length }
struct ResultSet {}
exception TimedOutException {}
service CloudService {
  i32 synBigData(1: Header header, 2: SynData data) throws (1: TimedOutException te),
  i32 synCuData(1: Header header, 2: SynData data) throws (1: TimedOutException te),
  i32 synDData(1: Header header, 2: list<string> ids) throws (1: TimedOutException te),
  void heartBeat(1: string branchid, 2: string time) throws (1: TimedOutException te),
  string CloudServertime() throws (1: TimedOutException te),
  list<string> getbusinessDateByBranch(1: string branchid) throws (1: TimedOutException te),
  void submitFile(1: Header header, 2: string fileName, 3: i64 fileSize, 4: FileBlock block) throws (1: TimedOutException te)
}

#!/usr/bin/env python3
"""Stand-in for the store app's app service (there is no store app here).

Listens on the local named pipe that stubs/Windows/AppService.cs connects to (under Mono, the Unix
socket CoreFxPipe_<PackageFamilyName>_<AppServiceName> in the temp folder) and answers each request
frame whose "Command" it knows with {"Path": ...}:
  store_app.py FAMILY SERVICE GetLibraryInstallerPath=/path/a.exe ExtractLibraryInstaller=/path/b.exe
"""
import json, os, socket, sys, tempfile

family, service, *pairs = sys.argv[1:]
paths = dict(p.split("=", 1) for p in pairs)
address = os.path.join(tempfile.gettempdir(), "CoreFxPipe_%s_%s" % (family, service))
if os.path.exists(address):
    os.remove(address)
server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
server.bind(address)
server.listen(1)
while True:
    conn, _ = server.accept()
    for line in conn.makefile("r"):
        frame = json.loads(line)
        command = frame["message"].get("Command")
        status = "Success" if command in paths else "Failure"
        reply = {"id": frame["id"], "kind": "response", "status": status, "message": {"Path": paths.get(command)}}
        conn.sendall((json.dumps(reply) + "\n").encode())
    conn.close()

#!/usr/bin/env python3
"""Stand-in for the store app's app service (there is no store app here).

Listens on the local named pipe that stubs/Windows/AppService.cs connects to (under Mono, the Unix
socket CoreFxPipe_<PackageFamilyName>_<AppServiceName> in the temp folder) and does the update
service's work for the installer named on its command line:
  store_app.py FAMILY SERVICE /path/to/installer.exe
GetLibraryInstallerPath answers {"Path": that installer}; ExtractLibraryInstaller copies it into a
folder of its own and answers {"Path": the copy}. Other commands fail. Each answer is printed.
"""
import json, os, shutil, socket, sys, tempfile

family, service, installer = sys.argv[1:4]
extract_folder = tempfile.mkdtemp(prefix="store_app-")


def answer(command):
    if command == "GetLibraryInstallerPath":
        return installer
    if command == "ExtractLibraryInstaller":
        return shutil.copy(installer, extract_folder)
    return None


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
        path = answer(command)
        status = "Success" if path is not None else "Failure"
        print("%s: %s %s" % (command, status, path or ""), flush=True)
        reply = {"id": frame["id"], "kind": "response", "status": status, "message": {"Path": path}}
        conn.sendall((json.dumps(reply) + "\n").encode())
    conn.close()

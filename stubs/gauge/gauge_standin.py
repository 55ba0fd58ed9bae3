#!/usr/bin/env python3
# Stand-in for the in-sim taxi guide gauge (the 2D panel window that PanelCfg.AddGauges adds to
# the user aircraft's panel.cfg), which runs inside the simulator and can't run here. Like the
# gauge it
#   - writes its key events into the client data area "LLTXKeyEvents" (through the SimConnect
#     stand-in: it appends "clientdata LLTXKeyEvents <code>" to OUTDIR/control.txt);
#   - reads the client data area "LLTXGaugeData" (socket port, lamp type, dialog open) that the
#     program writes (from the SimConnect stand-in's log, OUTDIR/sim.log);
#   - connects to the program's gauge server on that port and sends key codes
#     "prefix:action:index", one at a time: like a key press on the gauge, the next one waits
#     until the lists the program answers ("A<name>;..." available, "T<name>;..." route) show.
#
# Usage: gauge_standin.py OUTDIR [SCRIPT]   commands from SCRIPT, else typed on stdin, one a line:
#   open          key 98 (only while the guide is closed): the program opens the taxi guide
#                 (minimized); then connect
#   connect [p]   connect to port p, else to the port the program published
#   list          key 0: ask for the lists
#   add N         add the N-th available taxiway (keys 100..109 with an offset)
#   undo          key 110: remove the last taxiway
#   close         key 99: close the taxi guide
#   lamp 0|1      keys 130/131: flashing yellow or constant red lights
#   send TEXT     send TEXT as it is
#   wait S        wait S seconds
#   quit
import os
import socket
import sys
import threading
import time

PREFIX = "GAUGE"


class Gauge:
    def __init__(self, outdir):
        self.control = os.path.join(outdir, "control.txt")
        self.log = os.path.join(outdir, "sim.log")
        self.sock = None
        self.answered = threading.Event()

    def gauge_data(self):
        """Last (port, lamp type, dialog open) written to LLTXGaugeData, or None."""
        last = None
        try:
            with open(self.log, encoding="utf-8", errors="replace") as f:
                for line in f:
                    if "CLIENTDATA LLTXGaugeData = " in line:
                        values = line.split(" = ", 1)[1].split()
                        if len(values) >= 3:
                            last = tuple(int(float(v)) for v in values[:3])
        except OSError:
            pass
        return last

    def key_event(self, code):
        with open(self.control, "a") as f:
            f.write("clientdata LLTXKeyEvents %d\n" % code)
        print("key event %d written to LLTXKeyEvents" % code)

    def connect(self, port=None):
        if port is None:
            data = self.gauge_data()
            if data is None:
                print("no LLTXGaugeData published yet")
                return
            port = data[0]
        if self.sock is not None:
            self.sock.close()
        for _ in range(50):
            try:
                self.sock = socket.create_connection(("127.0.0.1", port), timeout=2)
                break
            except OSError:
                time.sleep(0.2)
        else:
            print("gauge server on port %d does not answer" % port)
            return
        self.sock.settimeout(None)
        print("connected to the gauge server on port %d" % port)
        threading.Thread(target=self.receive, args=(self.sock,), daemon=True).start()

    def receive(self, sock):
        while True:
            try:
                data = sock.recv(4096)
            except OSError:
                break
            if not data:
                break
            text = data.decode("utf-8", errors="replace")
            entries = [e for e in text.split(";") if e]
            available = [e[1:] for e in entries if e.startswith("A")]
            route = [e[1:] for e in entries if e.startswith("T")]
            print("received %r\n  available: %s\n  route:     %s" % (text, ", ".join(available), ", ".join(route)))
            sys.stdout.flush()
            self.answered.set()
        print("gauge server closed the connection")

    def send(self, text):
        if self.sock is None:
            print("not connected")
            return
        self.answered.clear()
        self.sock.sendall(text.encode("utf-8"))
        print("sent %s" % text)
        sys.stdout.flush()
        if not self.answered.wait(3):
            print("no answer")

    def open_guide(self):
        before = self.gauge_data()
        if before is not None and before[2] == 1:
            # like the gauge: with the guide open it shows the lists instead of sending key 98
            print("taxi guide already open")
            self.connect(before[0])
            return
        self.key_event(98)
        for _ in range(100):
            data = self.gauge_data()
            if data is not None and data != before and data[2] == 1:
                print("taxi guide open: port %d, lamp type %d" % (data[0], data[1]))
                self.connect(data[0])
                return
            time.sleep(0.1)
        print("the program did not publish an open taxi guide")

    def command(self, line):
        words = line.split()
        if not words or words[0].startswith("#"):
            return True
        cmd, args = words[0].lower(), words[1:]
        if cmd == "open":
            self.open_guide()
        elif cmd == "connect":
            self.connect(int(args[0]) if args else None)
        elif cmd == "list":
            self.send("%s:0:0" % PREFIX)
        elif cmd == "add" and args:
            n = int(args[0])
            self.send("%s:%d:%d" % (PREFIX, 100 + n % 10, n - n % 10))
        elif cmd == "undo":
            self.send("%s:110:0" % PREFIX)
        elif cmd == "close":
            self.send("%s:99:0" % PREFIX)
        elif cmd == "lamp" and args:
            self.key_event(131 if args[0] == "1" else 130)
        elif cmd == "send" and args:
            self.send(line.split(None, 1)[1])
        elif cmd == "wait" and args:
            time.sleep(float(args[0]))
        elif cmd == "quit":
            return False
        else:
            print("unknown command: %s" % line)
        sys.stdout.flush()
        return True


def main():
    if len(sys.argv) < 2:
        print("usage: gauge_standin.py OUTDIR [SCRIPT]")
        sys.exit(2)
    gauge = Gauge(sys.argv[1])
    source = open(sys.argv[2]) if len(sys.argv) > 2 else sys.stdin
    for line in source:
        if not gauge.command(line.strip()):
            break
    time.sleep(0.5)


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
"""Stand-in for a Verifone/Ingenico pad taking an application package over its serial port.

Opens a pseudo-terminal and links its device to the path given as the first argument (the port
that update_peri_app names). usbcomm.sendreq writes "<total length>|" and the package's bytes, in
one or more chunks; when the line falls quiet the pad keeps what it received in the file named by
the second argument and answers as sendreq reads it: a three-character length, then the count of
package bytes received so far.
"""
import os
import select
import sys
import tty


def main():
    link, received_file = sys.argv[1], sys.argv[2]
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print("update pad on", link, flush=True)
    package, total, pending = b"", 0, b""
    while True:
        quiet = not select.select([master], [], [], 0.3)[0]
        if not quiet:
            pending += os.read(master, 65536)
            continue
        if not pending:
            continue
        if not package:
            head, _, pending = pending.partition(b"|")
            total = int(head)
        package += pending
        pending = b""
        with open(received_file, "wb") as f:
            f.write(package)
        count = str(len(package)).encode("ascii")
        os.write(master, b"%03d" % len(count) + count)
        if len(package) >= total:
            package = b""


if __name__ == "__main__":
    main()

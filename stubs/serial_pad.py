#!/usr/bin/env python3
"""Stand-in for an Ingenico/Verifone pin pad on a serial port: no such pad is here.

Opens a pseudo-terminal, links its device to the path given as the first argument (the port that
Config.xml names) and answers form_Req_Msg's frames -- STX, FS, "msgId|mode|PPK|DPK|eMode|extra",
ETX, two-digit LRC -- framed the same way. The card and the PIN blocks entered come from the
PINPAD_SIM file, read for each request. A reply is a three-digit count and the '|' fields, or "0"
and an error code: 104 no card, 107 new PIN same as old, 108 confirm PIN differs. A line
"lrc=HH" makes the pad send HH as the LRC, as a reply garbled on the line would carry.
"""
import os
import sys
import tty

STX, FS, ETX = b"\x02", b"\x1c", b"\x03"


def sim():
    values = {}
    with open(os.environ["PINPAD_SIM"]) as f:
        for line in f:
            key, eq, value = line.partition("=")
            if eq and not key.lstrip().startswith("#"):
                values[key.strip()] = value.strip()
    return values


def lrc(body):
    return b"%02X" % (sum(body) & 0xFF)


def answer(body):
    msg_id, mode, _ppk, _dpk, _emode, *_ = body.decode("ascii").split("|") + [""] * 6
    dev = sim()
    if dev.get("card") not in ("swipe", "chip"):
        return "0104"
    pins = [p.strip() for p in dev.get("pin", "").split(",") if p.strip()]
    track2 = dev.get("track2", "")
    pan, _, rest = track2.partition("=")
    name = dev.get("track1", "^^").split("^")[1]
    if mode in ("1", "3"):
        pan = pan[:6] + "X" * (len(pan) - 10) + pan[-4:]
    fields = [pan, rest[:4], track2, name]
    if msg_id == "1":
        fields += pins[:1]
    elif msg_id == "10":
        if pins[0] != pins[1]:
            return "0108"
        fields += pins[1:2]
    elif msg_id == "9":
        if pins[1] == pins[0]:
            return "0107"
        if pins[2] != pins[1]:
            return "0108"
        fields += [pins[0], pins[2]]
    text = "|".join(["1", "GET"] + fields + [dev.get("serial", "")])
    return "%03d%s" % (len(text), text)


def main():
    master, slave = os.openpty()
    tty.setraw(slave)
    link = sys.argv[1]
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print("serial pad on", link, flush=True)
    pending = b""
    while True:
        pending += os.read(master, 4096)
        start, end = pending.find(STX), pending.find(ETX)
        if start < 0 or end < 0 or len(pending) < end + 3:
            continue
        body = pending[start + 2:end]
        pending = pending[end + 3:]
        reply = answer(body).encode("ascii")
        os.write(master, STX + FS + reply + ETX + sim().get("lrc", lrc(reply).decode()).encode("ascii"))


if __name__ == "__main__":
    main()

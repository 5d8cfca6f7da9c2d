#!/usr/bin/env python3
"""Stand-in for the mouse helper (mouse_polling.py beside the app).

Reads one JSON command on stdin and writes one JSON result, as MousePollingControl expects.
"inspect" lists two stand-in mice and answers the chosen one's rates, current rate and a token;
"apply" with that token and a listed rate sets the rate, kept in a small state file
(CONTROL_X_MOUSE_STATE, else controlx-mouse.json in the temporary folder). A wrong token or rate
answers ok false with an error.
"""
import hashlib
import json
import os
import sys
import tempfile

MICE = [
    {"id": "standin-wired", "name": "Mouse com fio (stand-in)", "manufacturer": "Control X"},
    {"id": "standin-wireless", "name": "Mouse sem fio (stand-in)", "manufacturer": "Control X"},
]
RATES = [125, 250, 500, 1000]
STATE = os.environ.get("CONTROL_X_MOUSE_STATE") or os.path.join(tempfile.gettempdir(), "controlx-mouse.json")


def token(mouse):
    return hashlib.sha256(("controlx:" + mouse["id"]).encode()).hexdigest()[:32]


def load():
    try:
        with open(STATE) as f:
            return json.load(f)
    except (OSError, ValueError):
        return {}


def describe(mouse, state):
    return {"ok": True, "devices": MICE, "selected": mouse["id"], "name": mouse["name"], "onboard": False,
            "token": token(mouse), "rates": RATES, "current": state.get(mouse["id"], 1000)}


def main():
    try:
        command = json.loads(sys.stdin.read() or "{}")
    except ValueError:
        command = {}
    state = load()
    if command.get("action") == "inspect":
        mouse = next((m for m in MICE if m["id"] == command.get("device")), MICE[0])
        result = describe(mouse, state)
    elif command.get("action") == "apply":
        mouse = next((m for m in MICE if token(m) == command.get("token")), None)
        if mouse is None:
            result = {"ok": False, "error": "Dispositivo desconhecido. Consulte o mouse novamente."}
        elif command.get("hz") not in RATES:
            result = {"ok": False, "error": "Taxa não suportada pelo dispositivo."}
        else:
            state[mouse["id"]] = command["hz"]
            with open(STATE, "w") as f:
                json.dump(state, f)
            result = describe(mouse, state)
    else:
        result = {"ok": False, "error": "Comando desconhecido."}
    sys.stdout.write(json.dumps(result) + "\n")


if __name__ == "__main__":
    main()

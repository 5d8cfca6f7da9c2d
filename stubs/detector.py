#!/usr/bin/env python3
"""Stand-in for the Control X detector (detector.py beside the app).

Speaks the pipe protocol of Inference: READY at start; CXINFO answers the processing in use; a
CXRGB, CXLIVE or CXFOCUS header line ("KIND width height stride confidence [options]") followed by
stride * height bytes of B, G, R pixels, top row first, answers a JSON list of records
[x, y, width, height, score], one for each connected region of marker-red pixels
(R >= 200, G <= 60, B <= 60). The score is the share of the region's box that is red; regions
scoring below the confidence are left out. CXFOCUS options are radius, association, point, quick
and an optional focus box x y width height: only pixels inside that box count. A bad header
answers a {"error": ...} line.
"""
import json
import sys


def regions(pixels, width, height, stride, box):
    left, top, right, bottom = 0, 0, width, height
    if box:
        x, y, w, h = box
        left, top = max(0, int(x)), max(0, int(y))
        right, bottom = min(width, int(x + w)), min(height, int(y + h))
    red = set()
    for row in range(top, bottom):
        base = row * stride
        for column in range(left, right):
            b, g, r = pixels[base + 3 * column:base + 3 * column + 3]
            if r >= 200 and g <= 60 and b <= 60:
                red.add((column, row))
    found = []
    while red:
        stack = [red.pop()]
        xs, ys, count = [], [], 0
        while stack:
            x, y = stack.pop()
            xs.append(x); ys.append(y); count += 1
            for step in ((x + 1, y), (x - 1, y), (x, y + 1), (x, y - 1)):
                if step in red:
                    red.remove(step)
                    stack.append(step)
        w, h = max(xs) - min(xs) + 1, max(ys) - min(ys) + 1
        found.append([min(xs), min(ys), w, h, round(count / float(w * h), 4)])
    return found


def main():
    source, out = sys.stdin.buffer, sys.stdout
    out.write("READY\n"); out.flush()
    while True:
        line = source.readline()
        if not line:
            return
        words = line.decode("ascii", "replace").split()
        if not words:
            continue
        if words[0] == "CXINFO":
            out.write(json.dumps({"provider": "CPU", "device": "Processador (stand-in)", "detector": "Marcador vermelho"}) + "\n")
            out.flush()
            continue
        try:
            if words[0] not in ("CXRGB", "CXLIVE", "CXFOCUS"):
                raise ValueError("comando desconhecido: " + words[0])
            width, height, stride = int(words[1]), int(words[2]), int(words[3])
            confidence = float(words[4])
            options = [float(value) for value in words[5:]]
            if width <= 0 or height <= 0 or stride < 3 * width:
                raise ValueError("dimensões inválidas")
        except (ValueError, IndexError) as problem:
            out.write(json.dumps({"error": str(problem)}) + "\n"); out.flush()
            continue
        pixels = source.read(stride * height)
        if len(pixels) < stride * height:
            return
        box = options[4:8] if words[0] == "CXFOCUS" and len(options) >= 8 else None
        records = [r for r in regions(pixels, width, height, stride, box) if r[4] >= confidence]
        out.write(json.dumps(records) + "\n"); out.flush()


if __name__ == "__main__":
    main()

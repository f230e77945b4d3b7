#!/bin/bash
# Stand-in for the app's bundled image-target trainer (StreamingAssets/TargetTrainer-Mac, the
# maker's own macOS tool). TargetTrainer runs it with one argument, the resized target JPG. The
# system's ffmpeg decodes the image to grey and python3 measures it in cells of 16 x 16 pixels:
# a cell is a feature when its gradients run both ways (the smaller eigenvalue of its gradient
# tensor, per pixel, is over 50). The features, each with its place, strength and the cell's 4 x 4
# mean greys, are written to <name>.gcss beside the image; stdout gives one JSON answer, the score
# being the stars (1 to 5) for the share of cells that are features, or a fail when under 10 are.
ffmpeg -nostdin -v quiet -i "$1" -f image2pipe -c:v pgm -pix_fmt gray - | python3 -c '
import json, math, sys
data = sys.stdin.buffer.read()
if not data.startswith(b"P5"):
    print(json.dumps({"result": "fail", "description": "Error: file extension is not supported for reading."}))
    sys.exit()
w, h = int(data.split()[1]), int(data.split()[2])
g = data[-w * h:]
cols, rows = w // 16, h // 16
xx, yy, xy, grey = [0.0] * (cols * rows), [0.0] * (cols * rows), [0.0] * (cols * rows), [0] * (cols * rows * 16)
for y in range(1, rows * 16 - 1):
    row = y * w
    for x in range(1, cols * 16 - 1):
        dx = (g[row + x + 1] - g[row + x - 1]) / 2
        dy = (g[row + w + x] - g[row - w + x]) / 2
        c = y // 16 * cols + x // 16
        xx[c] += dx * dx
        yy[c] += dy * dy
        xy[c] += dx * dy
for y in range(rows * 16):
    for x in range(cols * 16):
        grey[(y // 16 * cols + x // 16) * 16 + y % 16 // 4 * 4 + x % 16 // 4] += g[y * w + x]
features = []
for c in range(cols * rows):
    a, b, d = xx[c] / 256, xy[c] / 256, yy[c] / 256
    strength = (a + d) / 2 - math.sqrt(((a - d) / 2) ** 2 + b * b)
    if strength > 50:
        features.append("%d %d %.1f %s" % (c % cols * 16 + 8, c // cols * 16 + 8, strength, " ".join(str(v // 16) for v in grey[c * 16:c * 16 + 16])))
if len(features) < 10:
    print(json.dumps({"result": "fail", "description": "recognize feature number is too less."}))
    sys.exit()
with open(sys.argv[1][:sys.argv[1].rfind(".")] + ".gcss", "w") as gcss:
    gcss.write("gcss %d %d %d\n%s\n" % (w, h, len(features), "\n".join(features)))
print(json.dumps({"result": "success", "reco_score": max(1, math.ceil(5 * len(features) / (cols * rows)))}))
' "$1"

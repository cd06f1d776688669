# Stand-in for the Windows font "MS UI Gothic", which Form1's and Form2's layout constants assume.
# Windows draws a label's text 1/6 em right of the label's edge, and the layout counts on that:
# it places the count's label partly left of the window. Mono draws the text at the edge. So this
# writes Liberation Sans Narrow under that family name with every glyph narrowed to 0.7 and drawn
# 1/6 em further right in a cell 1/6 em wider: the count then lies inside the window, as on Windows.
# Usage: /usr/bin/python3 msuigothic.py <source .ttf> <target .ttf>
import sys
from fontTools.ttLib import TTFont

NARROWING = 0.7
font = TTFont(sys.argv[1])
glyf, hmtx = font["glyf"], font["hmtx"]
padding = font["head"].unitsPerEm // 6
for name in font.getGlyphOrder():
    glyph = glyf[name]
    if glyph.isComposite():
        # Its parts are moved with their own glyphs; only their offsets narrow.
        for component in glyph.components:
            component.x = round(component.x * NARROWING)
    elif glyph.numberOfContours > 0:
        glyph.coordinates.scale((NARROWING, 1))
        glyph.coordinates.translate((padding, 0))
        glyph.coordinates.toInt()
    hmtx[name] = (round(hmtx[name][0] * NARROWING) + padding, 0)
for name in font.getGlyphOrder():
    glyph = glyf[name]
    if glyph.numberOfContours != 0:
        glyph.recalcBounds(glyf)
        hmtx[name] = (hmtx[name][0], glyph.xMin)
for record in font["name"].names:
    if record.nameID in (1, 3, 4, 16):
        record.string = "MS UI Gothic"
    elif record.nameID == 6:
        record.string = "MSUIGothic"
font.save(sys.argv[2])

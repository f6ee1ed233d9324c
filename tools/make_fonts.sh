#!/bin/sh
# Builds the 92 SpriteFonts Shared.LoadContent loads, UIimages/<UI>/Fonts/{Text,Square}/font03..font25[b],
# with MonoGame's content builder from Debian's DejaVu fonts (fonts-dejavu-core): Sans for Text, Sans Mono
# for Square, the Bold faces for the b variants, at the point size the name gives. Writes the
# .spritefont descriptions to tools/fonts and the .xnb files to src/Content.
set -e
cd "$(dirname "$0")"
UI=ModernGlassFrost
DEJAVU=/usr/share/fonts/truetype/dejavu
TMP=${TMPDIR:-/tmp}/make_fonts
mkdir -p "$TMP/lib"
[ -x "$TMP/tool/mgcb" ] || dotnet tool install --tool-path "$TMP/tool" dotnet-mgcb --version 3.8.1.303
# mgcb's FreeType binding looks for libfreetype6.so; Debian ships libfreetype.so.6.
for d in /usr/lib/*-linux-gnu /lib/*-linux-gnu /usr/lib; do
  [ -e "$d/libfreetype.so.6" ] && ln -sf "$d/libfreetype.so.6" "$TMP/lib/libfreetype6.so" && break
done
set --
for dir in Text Square; do
  mkdir -p fonts/$dir
  for n in $(seq -w 3 25); do
    for b in "" b; do
      face=DejaVuSans; [ $dir = Square ] && face=DejaVuSansMono; [ -n "$b" ] && face=$face-Bold
      cat > fonts/$dir/font$n$b.spritefont <<EOF
<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
<Asset Type="Graphics:FontDescription">
<FontName>$DEJAVU/$face.ttf</FontName><Size>$(expr $n + 0)</Size><Spacing>0</Spacing><UseKerning>true</UseKerning>
<Style>Regular</Style><DefaultCharacter>?</DefaultCharacter>
<CharacterRegions><CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion>
<CharacterRegion><Start>&#160;</Start><End>&#255;</End></CharacterRegion>
<CharacterRegion><Start>&#8211;</Start><End>&#8230;</End></CharacterRegion></CharacterRegions>
</Asset>
</XnaContent>
EOF
      set -- "$@" /build:$dir/font$n$b.spritefont
    done
  done
done
cd fonts
LD_LIBRARY_PATH="$TMP/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" "$TMP/tool/mgcb" /quiet /compress /platform:DesktopGL \
  /outputDir:../../src/Content/UIimages/$UI/Fonts /intermediateDir:"$TMP/obj" \
  /importer:FontDescriptionImporter /processor:FontDescriptionProcessor "$@"

#!/usr/bin/env python3
"""Writes the blank placeholder art under src/Content: the PNGs, .x meshes and silent sounds that
tools/art.txt lists, the skybox TextureCube and the effects of FX below as .xnb holding MGFX
(OpenGL) effects with trivial GLSL shaders. Reads the race folders, effect.txt,
DiplomacyMessages.txt and script effect= lines, so run it again after those change."""
import glob, os, re, struct, zlib

C = os.path.normpath(os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'Content'))
I = lambda v: struct.pack('<i', v)
made = {}


def put(path, data):
    path = os.path.join(C, path)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)
    made[path] = os.path.splitext(path)[1]


def s7(s):  # .NET BinaryWriter string: 7-bit encoded length, UTF-8 bytes
    b, o, n = s.encode(), b'', len(s.encode())
    while n > 127:
        o, n = o + bytes([n & 127 | 128]), n >> 7
    return o + bytes([n]) + b


def xnb(reader, payload):
    r = 'Microsoft.Xna.Framework.Content.%s, MonoGame.Framework, Version=3.8.1.303, Culture=neutral, PublicKeyToken=null' % reader
    body = b'\1' + s7(r) + I(0) + b'\0\1' + payload
    return b'XNBd\5\1' + I(len(body) + 10) + body


def png(w, h, fill, border=b'', bw=2):  # RGBA, flat fill inside a bw-pixel border
    b = border or fill
    mid = b'\0' + (b * bw + fill * (w - 2 * bw) + b * bw if w > 2 * bw else b * w)
    rows = [b'\0' + b * w if y < bw or y >= h - bw else mid for y in range(h)]
    chunk = lambda t, d: struct.pack('>I', len(d)) + t + d + struct.pack('>I', zlib.crc32(t + d))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 6, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(b''.join(rows), 9)) + chunk(b'IEND', b''))


def sound(ms=100, rate=22050):  # silent 16-bit mono PCM SoundEffect
    n = rate * ms // 1000 * 2
    fmt = struct.pack('<HHIIHHH', 1, 1, rate, rate * 2, 2, 16, 0)
    return xnb('SoundEffectReader', I(len(fmt)) + fmt + I(n) + bytes(n) + I(0) + I(n // 2) + I(ms))


V = [(1, 0, 0), (-1, 0, 0), (0, 1, 0), (0, -1, 0), (0, 0, 1), (0, 0, -1)]  # octahedron
F = [(0, 2, 4), (2, 1, 4), (1, 3, 4), (3, 0, 4), (2, 0, 5), (1, 2, 5), (3, 1, 5), (0, 3, 5)]
vl = lambda l: ',\n'.join(';'.join('%.1f' % c for c in v) + ';' for v in l) + ';\n'
fl = ',\n'.join('3;%d,%d,%d;' % f for f in F) + ';\n'
MESH = ('xof 0303txt 0032\nFrame Root {\nFrameTransformMatrix {\n1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1;;\n}\n'
        'Mesh Octahedron {\n6;\n' + vl(V) + '8;\n' + fl + 'MeshNormals {\n6;\n' + vl(V) + '8;\n' + fl + '}\n'
        'MeshTextureCoords {\n6;\n' + vl([(v[0] * .5 + .5, v[1] * .5 + .5) for v in V]) + '}\n'
        'MeshMaterialList {\n1;\n8;\n' + ',\n'.join('0' * 8) + ';\nMaterial {\n0.8;0.8;0.8;1;;\n10;\n0;0;0;;\n0;0;0;;\n}\n}\n}\n}\n')

# Effects: name:kind, kind f float, i int, b bool, v2-v4 vectors, m matrix, t Texture2D, tc TextureCube,
# .N an array of N; '*' marks the matrices the vertex shader multiplies in order. Without '*' the
# effect is a SpriteBatch effect: pixel shader only, SpriteBatch's vertex shader stays.
LIGHT = 'EyePosition:v3 LightDirection:v3.3 AmbientColor:v4 AmbientIntensity:f DiffuseColor:v4.3 DiffuseIntensity:f.3 SpecularColor:v4.3 SpecularIntensity:f.3 '
MODEL = ('World:m* View:m* Projection:m* ColorMap:t NormalMap:t ' + LIGHT + 'alpha:f modificationMatrix:m slowpulse:f NoiseMap:t '
         'ScrollMap:t frame:f glowMult:f glowMultAfter:f glowPow:f glowPositiveColour:v3 glowNegativeColour:v3 noiseMult:f '
         'noiseMultAfter:f noisePow:f scrollColour:v4 scrollVector:v2')
PART = 'World:m* View:m* Projection:m* Colour:v3 modificationMatrix:m scaler:v3 '
HOLO = 'perlin:t normalT:t screenSize:v2 aspect:v2 MatrixTransform:m ViewportSize:v2 alpha:f blackness:f fadeedges:b frame:i genericdata:v2'
BB = ('xWorld:m* xView:m* xProjection:m* xBillboardTexture:t perlinTexture:t positionOffset:v3 ViewProj:m xCamPos:v3 scale:f '
      'alpha:f tint:v4 jumpDistance:f invisible:b glowFactor:f dust:b starOvered:f.200 alphas:f.200 premultiplied:b Hflip:b '
      'Hflip2:b Vflip:b Vflip2:b bobo:f animating:b')
TERRAIN = ('worldViewProj:m* heightmap:t environmentmap:t grassMap:t sandMap:t snowMap:t grassMapNormal:t sandMapNormal:t '
           'snowMapNormal:t waterWaveMap:t world:m camPos:v3 fog:b fogColour:v3 fogNear:f fogFar:f scanPosition:f dayTime:f '
           'dod:i starColour:v3 proximityToStar:f nightglow:b waterColour:v3 minWaterColour:v3 '
           'waterColourAttenuationDistances:v3 displacementWidth:f displacementHeight:f time:f waterHeight:f textureScale:f '
           'textureScale2:f zoomLevel0:f zoomLevel1:f zoomLevel2:f zoomLevel3:f zoomLevel4:f zoomLevel5:f zoomLevel6:f '
           'zoomLevel7:f percentToNextLevel:f percentToNextLevel2:f seaTextureScale:f maxHeight:f dayLightDir:v4 '
           'nightLightDir:v4 fBiasU:f fBiasV:f fScale:f scale:f skip:f xoffset:i zoffset:i x:f z:f')
FX = [('Shaders/BuildingModels Shaders/Ships Shaders/TestShips', 'Technique1', MODEL),
      ('Shaders/ShipPartXYZ Shaders/ShipPartNormal Shaders/ShipPartData Shaders/ShipPartScaleError', 'Technique1', PART),
      ('Shaders/stasisField', 'Technique1', PART + 'perlin:t ColourShield:v3 frame:f alpha:f'),
      ('Shaders/shield', 'Class0 Class1 Class2 Class3 Class4 Class5 Class6 Class7',
       'World:m* View:m* Projection:m* perlin:t frame:i pulse:f Colour:v4'),
      ('Shaders/optimisedgalaxybillboard Shaders/optimisedfleetbillboard Shaders/galaxybillboard',
       'Billboard GlowBillboard CylBillboard', BB),
      ('Shaders/HDTerrain', 'Terrain Water JustFog Scanner', TERRAIN),
      ('Shaders/sphereTransform', 'Technique1', 'worldViewProj:m* camPos:v3 scale:f alpha:f activated:b offset:v4 posinworld:b'),
      ('Shaders/skybox', 'Technique1', 'World:m* View:m* Projection:m* EyePosition:v3 Rotate:m surfaceTexture:tc'),
      ('Shaders/postprocessblur', 'Horizontal Vertical', 'Texture:t pixelSize:v2 brightness:f saturation:f contrast:f blurStrength:f')]
# The ship designer's pick effects, read back by ShipYardScreen: red part ID, green mirror, blue hull ID
# (Colour); the model-space position as position*0.0375+0.5; the model-space normal as normal*0.5+0.5.
PICK = {'Shaders/ShipPartData': 'vec4(Colour.xyz,1.0)',
        'Shaders/ShipPartXYZ': 'vec4((vs_v0*modificationMatrix).xyz/scaler.xyz*0.0375+0.5,1.0)',
        'Shaders/ShipPartNormal': 'vec4((vec4(vs_v2.xyz,0.0)*modificationMatrix).xyz*0.5+0.5,1.0)',
        'Shaders/ShipPartScaleError': 'vec4(abs(scaler.xyz-1.0),1.0)'}
# Effects that draw more than one flat colour: the vertex shader's code (parameters by name, a matrix's
# stored vec4 i, its column i, as name[i]; it sets p, the varyings vCol and vTex), its attributes (name,
# vertex element usage) and each technique's pixel colour ('' for the rest; ps_s0 samples the first texture).
# Billboards: the six corners of a quad share the star's position; each is moved by (corner - 0.5)
# times the vertex size and scale along the camera's right and up axes, then projected.
BILL = ('vec4 p=vs_v0*xWorld+vec4(positionOffset.xyz,0.0);\n'
        'p.xyz+=((vs_v3.x-0.5)*xView[0].xyz+(0.5-vs_v3.y)*xView[1].xyz)*vs_v2.x*scale.x;\n'
        'p=p*xView*xProjection;\nvCol=vs_v1*tint*vec4(1.0,1.0,1.0,alpha.x);\nvTex=vs_v3;\n',
        [('vs_v0', 0), ('vs_v1', 1), ('vs_v2', 10), ('vs_v3', 2)], {'': 'texture2D(ps_s0,vTex.xy)*vCol'})
# Terrain: the flat patch under the camera, spread over the view, coloured from the height map by
# map position (the world is 9830400 by 4915200); water, fog and scanner add nothing.
TERR = ('vec4 p=vec4(vs_v0.x*65536.0,vs_v0.y,vs_v0.z*65536.0,1.0);\n'
        'vTex=vec4((camPos.xz+p.xz*scale.x)/vec2(9830400.0,4915200.0),0.0,0.0);\np=p*worldViewProj;\n',
        [('vs_v0', 0)], {'': 'vec4(0.0)', 'Terrain': 'vec4(vec3(0.2,0.25,0.2)+0.6*texture2D(ps_s0,vTex.xy).rgb,1.0)'})
# The planet's hex plane and a colony's plane (placed at offset when posinworld): vertex colour times alpha.
PLANE = ('vec4 p=vec4(vs_v0.xyz+offset.xyz*posinworld.x,1.0)*worldViewProj;\nvCol=vs_v1*vec4(1.0,1.0,1.0,alpha.x);\n',
         [('vs_v0', 0), ('vs_v1', 1)], {'': 'vCol'})
DRAW = dict([(n, BILL) for n in 'Shaders/optimisedgalaxybillboard Shaders/optimisedfleetbillboard Shaders/galaxybillboard'.split()]
            + [('Shaders/HDTerrain', TERR), ('Shaders/sphereTransform', PLANE)])
KIND = {'f': (0, 3, 1, 1), 'i': (0, 2, 1, 1), 'b': (0, 1, 1, 1), 'v2': (1, 3, 1, 2), 'v3': (1, 3, 1, 3), 'v4': (1, 3, 1, 4),
        'm': (2, 3, 4, 4), 't': (3, 7, 0, 0), 'tc': (3, 9, 0, 0)}


def param(name, kind, n=0):  # class, type, name, semantic, annotations, rows, columns, elements, members, data
    c, t, r, w = KIND[kind]
    head = bytes([c, t]) + s7(name) + s7('') + I(0) + bytes([r, w])
    if n:
        return head + I(n) + b''.join(param('', kind) for _ in range(n)) + I(0)
    return head + I(0) + I(0) + bytes(4 * r * w if t < 4 else 0)


def shader(vs, code, sampler=None, cbuffers=b'', attrs=()):
    code = ('#ifdef GL_ES\nprecision highp float;\n#endif\n' + code + '\n').encode()
    o = bytes([vs]) + I(len(code)) + code  # sampler: 2D, texture slot 0, sampler slot 0, no state, name, parameter
    o += b'\1\0\0\0\0' + s7('ps_s0') + bytes([sampler]) if sampler is not None else b'\0'
    return o + bytes([len(cbuffers)]) + cbuffers + bytes([len(attrs)]) + b''.join(
        s7(a) + bytes([u, 0]) + b'\0\0' for a, u in attrs)


FIX = ('gl_Position.y=gl_Position.y*posFixup.y;\ngl_Position.xy+=posFixup.zw*gl_Position.ww;\n'
       'gl_Position.z=gl_Position.z*2.0-gl_Position.w;\n}')  # MonoGame's flip and depth range


def drawn(ps, tex, techs, code, attrs, cols):  # a DRAW entry's shaders and each technique's shader indices
    used = [i for i, p in enumerate(ps) if p[1][0] != 't' and re.search(r'(?<![.\w])%s\b' % p[0], code)]
    at = [0]
    for i in used:
        at.append(at[-1] + (4 if ps[i][1] == 'm' else 1))
    reg = {ps[i][0]: (r, ps[i][1]) for i, r in zip(used, at)}
    v = lambda r: 'vs_uniforms_vec4[%d]' % r
    sub = lambda m: m.group() if m.group(1) not in reg else v(reg[m.group(1)][0] + int(m.group(2))) if m.group(2) else (
        'mat4(%s)' % ','.join(v(reg[m.group(1)][0] + j) for j in range(4)) if reg[m.group(1)][1] == 'm' else v(reg[m.group(1)][0]))
    cb = I(1) + s7('vs_uniforms_vec4') + struct.pack('<h', 16 * at[-1]) + I(len(used)) + b''.join(
        I(i) + struct.pack('<H', 16 * a) for i, a in zip(used, at))
    var = 'varying vec4 vCol;\nvarying vec4 vTex;\n'
    vs = ('uniform vec4 vs_uniforms_vec4[%d];\nuniform vec4 posFixup;\n' % at[-1] + ''.join('attribute vec4 %s;\n' % a for a, u in attrs)
          + var + 'void main(){\nvCol=vec4(1.0);\n' + re.sub(r'(?<![.\w])(\w+)(?:\[(\d)\])?', sub, code) + 'gl_Position=p;\n' + FIX)
    pix = list(dict.fromkeys(cols.values()))
    sh = [shader(0, ('uniform sampler2D ps_s0;\n' if 'ps_s0' in c else '') + var + 'void main(){gl_FragColor=%s;}' % c,
                 tex[0] if 'ps_s0' in c else None) for c in pix]
    return cb, sh + [shader(1, vs, None, b'\0', attrs)], [(len(pix), pix.index(cols.get(t, cols['']))) for t in techs]


def effect(techs, spec, out=None):  # out: a pick effect's colour, worked out per vertex from the uniforms it names, or a DRAW entry
    spec = spec.split()
    chain = [i for i, p in enumerate(spec) if '*' in p]
    ps = [p.replace('*', '').split(':') for p in spec]
    tex = [i for i, p in enumerate(ps) if p[1] == 't'][:1]
    if isinstance(out, tuple):
        return wrap(techs, ps, *drawn(ps, tex, techs, *out))
    extra = [i for i, p in enumerate(ps) if out and re.search(r'\b%s\b' % p[0], out)]
    n = len(chain)
    at = [4 * k for k in range(n + 1)]
    for i in extra:
        at.append(at[-1] + (4 if ps[i][1] == 'm' else 1))
    body = I(1) + s7('vs_uniforms_vec4') + struct.pack('<h', 16 * at[-1]) + I(len(at) - 1) + b''.join(
        I(i) + struct.pack('<H', 16 * at[k]) for k, i in enumerate(chain + extra)) if n else I(0)
    col = 'vPick' if out else 'texture2D(ps_s0,vTexCoord0.xy)' if tex else 'vec4(0.1,0.12,0.2,1.0)'
    fs = ('uniform sampler2D ps_s0;\n' if tex else '') + 'varying vec4 vTexCoord0;\n' + (
        'varying vec4 vPick;\n' if out else '') + (
        'void main(){gl_FragColor=%s;}' % col if n else 'varying vec4 vFrontColor;\nvoid main(){gl_FragColor=%s*vFrontColor;}' % col)
    sh = [shader(0, fs, tex[0] if tex else None)]
    if n:  # position * each marked matrix, stored transposed as four vec4 rows per matrix
        u = lambda k: ','.join('dot(p,vs_uniforms_vec4[%d])' % (4 * k + j) for j in range(4))
        reg = {ps[i][0]: 'mat4(%s)' % ','.join('vs_uniforms_vec4[%d]' % (r + j) for j in range(4)) if ps[i][1] == 'm'
               else 'vs_uniforms_vec4[%d]' % r for i, r in zip(extra, at[n:])}
        pick = ('attribute vec4 vs_v2;\nvarying vec4 vPick;\n', 'vPick=%s;\n' % re.sub(
            r'\w+', lambda m: reg.get(m.group(), m.group()), out)) if out else ('', '')
        vs = ('uniform vec4 vs_uniforms_vec4[%d];\nuniform vec4 posFixup;\nattribute vec4 vs_v0;\nattribute vec4 vs_v1;\n'
              % at[-1] + pick[0] + 'varying vec4 vTexCoord0;\nvoid main(){\nvec4 p=vs_v0;\n' + pick[1]
              + ''.join('p=vec4(%s);\n' % u(k) for k in range(n))
              + 'gl_Position=p;\nvTexCoord0=vs_v1;\n' + FIX)
        sh.append(shader(1, vs, None, b'\0', [('vs_v0', 0), ('vs_v1', 2)] + [('vs_v2', 3)] * bool(out)))
    return wrap(techs, ps, body, sh, [(1 if n else -1, 0)] * len(techs))


def wrap(techs, ps, body, sh, passes):  # cbuffers, shaders, parameters, one pass per technique (vertex, pixel shader)
    body += I(len(sh)) + b''.join(sh) + I(len(ps)) + b''.join(
        param(p[0], *(lambda k: (k[0], int(k[1])) if len(k) > 1 else (k[0],))(p[1].split('.'))) for p in ps)
    body += I(len(techs)) + b''.join(s7(t) + I(0) + I(1) + s7('P0') + I(0) + I(v) + I(f) + b'\0\0\0' for t, (v, f) in zip(techs, passes))
    mgfx = b'MGFX\12\0' + I(zlib.crc32(body) - (1 << 31)) + body + b'MGFX'  # version 10, OpenGL, key, ..., tail
    return xnb('EffectReader', I(len(mgfx)) + mgfx)


def expand(s):  # {a,b,c} and {0..9}
    m = re.search(r'\{([^{}]*)\}', s)
    if not m:
        return [s]
    r = lambda a: re.fullmatch(r'(\d+)\.\.(\d+)', a)
    opts = [o for a in m.group(1).split(',') for o in (
        [str(i) for i in range(int(r(a).group(1)), int(r(a).group(2)) + 1)] if r(a) else [a])]
    return [x for o in opts for x in expand(s[:m.start()] + o + s[m.end():])]


races = sorted({os.path.basename(d) for d in glob.glob(os.path.join(C, 'Races', '*')) if os.path.isdir(d)}
               | {'Kazzir', 'Sauros', 'Renegades', 'Revenants'})
var = {'R': '{%s}' % ','.join(races)}
kind, style, prefix = 'png', None, ''
for line in open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'art.txt'), encoding='utf-8'):
    line = line.rstrip('\n')
    if not line.strip() or line.startswith('#'):
        continue
    if line.startswith('>'):
        prefix = line[1:]
    elif line.startswith('@'):
        a = line[1:].split('#')[0].split()
        kind = a[0] if a[0] in ('x', 'snd', 'part') else 'png'
        if kind == 'png':
            w, h = map(int, a[0].split('x'))
            style = (w, h, bytes.fromhex(a[1]), bytes.fromhex(a[2]) if len(a) > 2 else b'')
    else:
        for p in expand(re.sub(r'\$(\w+)', lambda m: var[m.group(1)], prefix + line)):
            if kind == 'png':
                put(p + '.png', png(*style))
            elif kind == 'x':
                put(p + '.x', MESH.encode())
            elif kind == 'snd':
                put(p + '.xnb', sound())
            else:
                put(p + '/model.x', MESH.encode())
                for size in ('256', '1024'):
                    put(p + '/%s/DefaultMaterial_Base_Color.png' % size, png(4, 4, b'\x90\x90\xa0\xff'))
                    put(p + '/%s/DefaultMaterial_Normal_DirectX.png' % size, png(4, 4, b'\x80\x80\xff\xff'))

# Every diplomacy situation folder of every race holds one clip per message line of that section
# (Race.SelectMessage indexes the clips by message), at least one so the folder exists.
SECTIONS = ('AcceptDealBegrudgingly AcceptDealNeutralFair AcceptDealPositive AcceptGiftGenerous CaughtSpy CounterOfferMade '
            'DealCancelledAngry DealCancelledHappy DealCancelledNeutral DiplomatBusyAngry DiplomatBusyNeutral DiplomatBusyWar '
            'FirstContactAmbassadorShip FirstContactColonyShip FirstContactCombatShip FirstContactMissile '
            'FirstContactPlanetInRange FirstContactScoutShip FirstContactWormhole GreetingFriendly GreetingHostile '
            'GreetingNeutral OffendedByDeal RejectDealFairPositive RejectDealNeutral TheirDealIsRejectedHostile '
            'TheirDealIsRejectedNeutral TheirDealIsRejectedPositive WiseDecision').split()
for r in races:
    sec, seen = 'AcceptDealBegrudgingly', dict.fromkeys(SECTIONS, 0)
    path = os.path.join(C, 'Races', r, 'DiplomacyMessages.txt')
    for l in open(path, encoding='utf-8-sig').read().splitlines() if os.path.exists(path) else []:
        if l and not l.startswith('#'):
            if l.startswith('[') and l[1:-1] in seen:
                sec = l[1:-1]
            elif not l.startswith('['):
                seen[sec] += 1
    for s in SECTIONS:
        for n in range(max(1, seen[s])):
            put('Races/%s/DiplomacyAudio/%s/%d.xnb' % (r, s, n + 1), sound())

# SpriteBatch techniques: "Ancient", each race's effect.txt names and the scripts' effect= names
# (the tech trees' effect= lines are tech effects).
holo = {'Ancient'}
for f in glob.glob(os.path.join(C, 'Races', '*', 'effect.txt')):
    holo.update(re.sub(r'\s', '', open(f, encoding='utf-8-sig').read()).split(';')[:2])
for f in glob.glob(os.path.join(C, '**', '*.txt'), recursive=True):
    if os.sep + 'TechTrees' + os.sep not in f:
        holo.update(re.findall(r'(?im)^\s*effect\s*=\s*([^\s=;]+)\s*$', open(f, encoding='utf-8-sig', errors='replace').read()))
FX.append(('Shaders/holographicEffect Shaders/victoryHolographicEffect', ' '.join(sorted(holo - {''})), HOLO))
FX.append((' '.join('Races/%s/Ships' % r for r in races), 'Technique1', MODEL))
for names, techs, spec in FX:
    for n in names.split():
        put(n + '.xnb', effect(techs.split(), spec, PICK.get(n, DRAW.get(n))))
put('Backgrounds/Combined/default.xnb', xnb('TextureCubeReader', I(0) + I(4) + I(1) + (I(64) + b'\x10\x10\x20\xff' * 16) * 6))
print({e: list(made.values()).count(e) for e in set(made.values())})

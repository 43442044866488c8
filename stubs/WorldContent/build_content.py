#!/usr/bin/env python3
# Writes the world content package (Assets/WorldContent/) from the plain sources beside this
# script, in the Addressables stand-in's format (stubs/UnityEngine/Media/Addressables):
#   Source/addresses.json: {"<address>": ["<asset name>", "<type>"]}
#   Source/<bundle>/<asset name>.json: one asset in the JSON format Resources reads; all the
#     assets of a folder go into one bundle; {"$asset": "<name>"} refers to another asset, and
#     {"$prefab": "<name>", ...} in a list of children puts a copy of that prefab there;
#     {"$variant": "<name>", "set": {"/<path>": value}} as a whole asset is a copy of that asset
#     with the values at those paths (keys and list indices) replaced.
# Out: <version>/<package>/ for the server (LinuxServer) and client (StandaloneLinux64) packages,
# each with catalog.bin, catalog.hash and <md5>.bundle files; release.sha256 (sha256sum lines of
# every package file) and content-version, the release's version (the SHA-256 of release.sha256),
# as WorldContentLoader reads them. The lockit asset's texts of LockitKey keys also go to the
# client's language packs Assets/StreamingAssets/Localizations/lockit_en.bin and lockit_ru.bin
# (a LockitLangContainer of src/NorroVel/Localizations/Lockit.proto each).
# Run: python3 stubs/WorldContent/build_content.py
import hashlib, json, os, re, shutil

HERE = os.path.dirname(os.path.abspath(__file__))
SOURCE = os.path.join(HERE, "Source")
ROOT = os.path.join(HERE, "..", "..")
OUT = os.path.join(ROOT, "Assets", "WorldContent")
ORIGIN = "https://world-content.invalid/"
PACKAGES = ["LinuxServer", "StandaloneLinux64"]

def refs(value):
    if isinstance(value, dict):
        if "$asset" in value:
            yield value["$asset"]
        for v in value.values():
            yield from refs(v)
    elif isinstance(value, list):
        for v in value:
            yield from refs(v)

groups, owner = {}, {}
for group in sorted(os.listdir(SOURCE)):
    folder = os.path.join(SOURCE, group)
    if not os.path.isdir(folder):
        continue
    groups[group] = {}
    for file in sorted(os.listdir(folder)):
        name = file[:-len(".json")]
        assert name not in owner, "asset name used twice: " + name
        with open(os.path.join(folder, file), encoding="utf-8") as f:
            groups[group][name] = json.load(f)
        owner[name] = group

def variant(node):
    if "$variant" not in node:
        return node
    copy = json.loads(json.dumps(asset(node["$variant"])))
    for path, value in node["set"].items():
        *parents, last = path.strip("/").split("/")
        target = copy
        for key in parents:
            target = target[int(key) if isinstance(target, list) else key]
        target[int(last) if isinstance(target, list) else last] = value
    return copy

# {"$prefab": "<name>", ...} among a prefab's children: a copy of that asset, the keys given
# replacing its own (a nested prefab; Unity's prefab instances in a scene); its {"$ref"} paths,
# from its own root, become paths from the outer root.
def rebase(value, prefix):
    if isinstance(value, dict):
        if "$ref" in value:
            return dict(value, **{"$ref": (prefix + "/" + value["$ref"]).rstrip("/")})
        return {k: rebase(v, prefix) for k, v in value.items()}
    if isinstance(value, list):
        return [rebase(v, prefix) for v in value]
    return value

def asset(name):
    return groups[owner[name]][name]

def expand(node, path):
    if "$prefab" in node:
        copy = dict(asset(node["$prefab"]))
        copy.update({k: v for k, v in node.items() if k != "$prefab"})
        return rebase(expand(copy, ""), path)
    if "children" not in node:
        return node
    named = lambda c: c.get("name") or asset(c["$prefab"]).get("name", "GameObject") if "$prefab" in c else c.get("name", "GameObject")
    return dict(node, children=[expand(c, (path + "/" + named(c)).lstrip("/")) for c in node["children"]])

groups = {g: {n: variant(a) for n, a in assets.items()} for g, assets in groups.items()}
groups = {g: {n: expand(a, "") for n, a in assets.items()} for g, assets in groups.items()}
files, names = {}, {}
for group, assets in groups.items():
    data = json.dumps({"assets": assets}, ensure_ascii=False, sort_keys=True, separators=(",", ":")).encode("utf-8")
    names[group] = hashlib.md5(data).hexdigest() + ".bundle"
    files[names[group]] = data
order = sorted(groups)

def needs(name, seen):
    for other in refs(groups[owner[name]][name]):
        assert other in owner, name + " refers to an unknown asset " + other
        if other not in seen:
            seen.add(other)
            needs(other, seen)
    return seen

with open(os.path.join(SOURCE, "addresses.json"), encoding="utf-8") as f:
    addresses = json.load(f)
catalog = {"bundles": [{"id": ORIGIN + names[g], "size": len(files[names[g]])} for g in order], "assets": []}
for address, (name, kind) in addresses.items():
    bundles = [owner[name]] + sorted({owner[x] for x in needs(name, set())} - {owner[name]})
    catalog["assets"].append({"address": address, "type": kind, "name": name, "bundles": [order.index(g) for g in bundles]})
files["catalog.bin"] = json.dumps(catalog, indent=1).encode("utf-8")
files["catalog.hash"] = hashlib.md5(files["catalog.bin"]).hexdigest().encode("ascii")

shutil.rmtree(OUT, ignore_errors=True)
manifest = ""
for package in PACKAGES:
    for file in sorted(files):
        manifest += hashlib.sha256(files[file]).hexdigest() + "  " + package + "/" + file + "\n"
version = hashlib.sha256(manifest.encode("ascii")).hexdigest()
for package in PACKAGES:
    folder = os.path.join(OUT, version, package)
    os.makedirs(folder)
    for file, data in files.items():
        with open(os.path.join(folder, file), "wb") as f:
            f.write(data)
with open(os.path.join(OUT, "release.sha256"), "w", encoding="ascii") as f:
    f.write(manifest)
with open(os.path.join(OUT, "content-version"), "w", encoding="ascii") as f:
    f.write(version + "\n")
print(version)

# LockitKey numbers: by position, counting on from the last "= N".
with open(os.path.join(ROOT, "src", "LockitKey.cs"), encoding="utf-8") as f:
    body = re.sub(r"//.*", "", f.read())
body = body[body.index("{", body.index("enum LockitKey")) + 1:body.rindex("}")]
numbers, next_number = {}, 0
for member in filter(None, (m.strip() for m in body.split(","))):
    name, _, value = member.partition("=")
    next_number = int(value) if value.strip() else next_number
    numbers[name.strip()] = next_number
    next_number += 1

def varint(n):
    out = b""
    while True:
        out += bytes([(n & 0x7F) | (0x80 if n > 0x7F else 0)])
        n >>= 7
        if not n:
            return out

def field(number, data):
    return varint(number << 3 | 2) + varint(len(data)) + data

packs = os.path.join(ROOT, "Assets", "StreamingAssets", "Localizations")
os.makedirs(packs, exist_ok=True)
entries = asset(addresses["world/lockit"][0])["Entries"]
for language, column in (("en", "English"), ("ru", "Russian")):
    pack = b""
    for entry in entries:
        if entry["Key"] in numbers:
            # A map entry of LangContainer (field 1): the key as a varint (field 1), the text (field 2).
            pack += field(1, varint(1 << 3) + varint(numbers[entry["Key"]]) + field(2, entry[column].encode("utf-8")))
    with open(os.path.join(packs, "lockit_%s.bin" % language), "wb") as f:
        f.write(pack)

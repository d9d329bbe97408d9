#!/usr/bin/env python3
# Packs the plain arena and fleet descriptors (Arena/*.json, Fleet/*.json beside this file) into the
# .bytes DataStore reads from bundle "datastore" (../StreamingAssets/datastore/<id>.bytes).
# Layout, as DataStore._DecryptionStream reads it: "BSAR", 4 header bytes (VERSION 0, skipped),
# 16-byte IV, then AES-256-CBC/PKCS7 with key = SHA-256(UTF-8 "Arena/<id>.json" or "Fleet/<id>.json")
# of: int32 little-endian JSON byte length + UTF-8 JSON.
# The IV is taken from a hash of the contents, so packing again gives the same files.
import hashlib, os, struct, sys
from cryptography.hazmat.primitives import padding
from cryptography.hazmat.primitives.ciphers import Cipher, algorithms, modes

HERE = os.path.dirname(os.path.abspath(__file__))
OUT = os.path.join(HERE, "..", "StreamingAssets", "datastore")


def pack(kind, name):
    with open(os.path.join(HERE, kind, name), "rb") as f:
        json = f.read()
    key = hashlib.sha256((kind + "/" + name).encode("utf-8")).digest()
    iv = hashlib.sha256(key + json).digest()[:16]
    padder = padding.PKCS7(128).padder()
    plain = padder.update(struct.pack("<i", len(json)) + json) + padder.finalize()
    enc = Cipher(algorithms.AES(key), modes.CBC(iv)).encryptor()
    blob = b"BSAR" + struct.pack("<I", 0) + iv + enc.update(plain) + enc.finalize()
    with open(os.path.join(OUT, name[:-len(".json")] + ".bytes"), "wb") as f:
        f.write(blob)


os.makedirs(OUT, exist_ok=True)
for kind in ("Arena", "Fleet"):
    for name in sorted(os.listdir(os.path.join(HERE, kind))):
        if name.endswith(".json"):
            pack(kind, name)
            print(kind + "/" + name)

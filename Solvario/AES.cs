using System;
using C = System.Security.Cryptography;

namespace Solvario {

  /// <summary>
  /// AES-128 with one fixed key: single blocks (eblk) and whole messages of any length (emsg/dmsg)
  /// in CFB mode with a zero start vector, the same feedback that AesStream runs.
  /// </summary>
  public class AES {

    public static readonly AES Empty = new AES(Key128.Empty);

    readonly C.ICryptoTransform enc;

    public Key128 Key { get; }

    public AES(byte[] key): this(new Key128(key)) {}

    public AES(string key): this(new Key128(key)) {}

    public AES(Key128 key) {
      Key = key;
      using (var aes = C.Aes.Create()) {
        aes.Mode = C.CipherMode.ECB;
        aes.Padding = C.PaddingMode.None;
        enc = aes.CreateEncryptor(key.ToByteArray(), null);
      }
    }

    /// <summary>Encrypts one 16-byte block in place.</summary>
    public void eblk(byte[] blk) { eblk(blk, 0, blk, 0); }

    /// <summary>Encrypts the 16 bytes at so into dst at doff (the two may overlap).</summary>
    public void eblk(byte[] src, int so, byte[] dst, int doff) {
      lock (enc) enc.TransformBlock(src, so, 16, dst, doff);
    }

    public void emsg(byte[] dst, int dOff, byte[] src, int sOff, int len) { cfb(dst, dOff, src, sOff, len, true); }

    public void dmsg(byte[] dst, int dOff, byte[] src, int sOff, int len) { cfb(dst, dOff, src, sOff, len, false); }

    void cfb(byte[] dst, int dOff, byte[] src, int sOff, int len, bool encrypt) {
      var reg = new byte[16];
      for (int i = 0; i < len; i++) {
        int k = i & 15;
        if (k == 0) eblk(reg, 0, reg, 0);
        byte s = src[sOff + i], d = (byte)(reg[k] ^ s);
        reg[k] = encrypt ? d : s;
        dst[dOff + i] = d;
      }
    }
  }

  /// <summary>SHA-1 over the concatenation of the given parts.</summary>
  public static class SHA1 {
    public static byte[] hash(params byte[][] parts) {
      using (var sha = C.SHA1.Create()) {
        foreach (var p in parts) sha.TransformBlock(p, 0, p.Length, null, 0);
        sha.TransformFinalBlock(new byte[0], 0, 0);
        return sha.Hash;
      }
    }
  }
}

using System.Text;
using System;
using System.Globalization;

/// <summary>
/// Encrypting & Decrypting (XOR Paswword)
/// </summary>
public static class CryptoScript
{
    /// <summary>
    /// Generating a combined password
    /// </summary>
    private static string GetPassword()
    {
        var arg1 = "very";
        var arg2 = "very_";
        var arg3 = "hard";
        var arg4 = 60.ToString(CultureInfo.InvariantCulture);
        // The key is rebuilt from fixed parts on every call. Changing any part makes every string
        // crypted earlier unreadable.
        return arg1 + arg2 + arg2 + arg1 + arg4 + arg3;
    }

    /// <summary>
    /// Encrypting UTF8 string
    /// </summary>
    public static string Crypt(string text)
    {
        return Convert.ToBase64String(Algorithm(Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>
    /// Encrypting byte array
    /// </summary>
    public static string Crypt(Byte[] bytes)
    {
        return Convert.ToBase64String(Algorithm(bytes));
    }

    /// <summary>
    /// Decrypting string (UTF8 string only) and getting UTF8 string
    /// </summary>
    public static string Decrypt(string base64)
    {
        var bytes = Algorithm(Convert.FromBase64String(base64));
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Private method for XOR algorithm for bytes array
    /// </summary>
    private static byte[] Algorithm(byte[] data)
    {
        var pass = GetPassword();
        var passEncode = Encoding.UTF8.GetBytes(pass);
        byte[] encryptBytes = new byte[data.Length];
        var passLength = passEncode.Length;
        for (int i = 0; i < data.Length; i++)
            encryptBytes[i] = (Byte)(data[i] ^ passEncode[i % passLength]);
        return encryptBytes;
    }
    /// <summary>
    /// Encrypting option text
    /// </summary>
    public static string Crypt(string text, System.Text.Encoding encoding)
    {
        
        return Convert.ToBase64String(Algorithm(encoding.GetBytes(text)));
    }

    /// <summary>
    /// Encrypting option byte array
    /// </summary>
    public static string Crypt(Byte[] bytes, System.Text.Encoding encoding)
    {
        return Convert.ToBase64String(Algorithm(bytes));
    }
}

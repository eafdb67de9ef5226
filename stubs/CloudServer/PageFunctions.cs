// Stand-in for the web page's script functions rc4Encrypt, str_md5 and hexEncode, which the game
// calls to sign its requests (`jkawsl`). The host compiles them in as the page; the service replacement
// uses them to check what the game signs.
using System.Security.Cryptography;
using System.Text;

static class PageFunctions
{
    // Standard RC4: the key's chars schedule the state, the keystream is XORed over the text's chars (0-255).
    public static string Rc4Encrypt(string key, string text)
    {
        var s = new int[256];
        for (int i = 0; i < 256; i++) s[i] = i;
        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + s[i] + (key[i % key.Length] & 0xFF)) & 0xFF;
            (s[i], s[j]) = (s[j], s[i]);
        }
        var sb = new StringBuilder(text.Length);
        for (int n = 0, i = 0, j = 0; n < text.Length; n++)
        {
            i = (i + 1) & 0xFF;
            j = (j + s[i]) & 0xFF;
            (s[i], s[j]) = (s[j], s[i]);
            sb.Append((char)((text[n] & 0xFF) ^ s[(s[i] + s[j]) & 0xFF]));
        }
        return sb.ToString();
    }

    // Lowercase hex MD5 of the text's chars taken as bytes (Latin-1).
    public static string StrMd5(string text) =>
        Convert.ToHexStringLower(MD5.HashData(Encoding.Latin1.GetBytes(text)));

    // Each char as two lowercase hex digits.
    public static string HexEncode(string text) =>
        Convert.ToHexStringLower(Encoding.Latin1.GetBytes(text));
}

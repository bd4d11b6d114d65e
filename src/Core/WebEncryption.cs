using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json;

namespace SolvoMex.Core.Extensions;

/// <summary>
/// A value's JSON, encrypted with AES-GCM under a key derived from the password by PBKDF2, written as
/// URL-safe base64 of salt, nonce, tag and ciphertext. A wrong password or altered text throws.
/// </summary>
public static class WebEncryptionExtensions
{
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    /// <summary>
    /// 16 + 12 + 16 = 44 bytes come before the ciphertext, which is as long as the JSON; seven JSON
    /// bytes give 51 bytes, or 68 base64url characters.
    /// </summary>
    private const int HeaderSize = SaltSize + NonceSize + TagSize;
    /// <summary>
    /// Changing the iterations or hash makes every string written before unreadable.
    /// </summary>
    private const int Iterations = 100_000;

    public static string ConvertToWebEncryptedString<T>(this T value, string password)
    {
        byte[] plain = JsonSerializer.SerializeToUtf8Bytes(value);
        byte[] output = new byte[HeaderSize + plain.Length];
        Span<byte> salt = output.AsSpan(0, SaltSize);
        Span<byte> nonce = output.AsSpan(SaltSize, NonceSize);
        // A fresh salt and nonce on each call give a new key each time, so equal values never
        // encrypt alike.
        RandomNumberGenerator.Fill(salt);
        RandomNumberGenerator.Fill(nonce);
        using AesGcm aes = new(DeriveKey(password, salt), TagSize);
        aes.Encrypt(nonce, plain, output.AsSpan(HeaderSize), output.AsSpan(SaltSize + NonceSize, TagSize));
        return Base64Url.EncodeToString(output);
    }

    public static T ConvertFromWebEncryptedString<T>(this string value, string password)
    {
        byte[] input = Base64Url.DecodeFromChars(value);
        // Rejected before slicing, since a shorter input cannot hold salt, nonce and tag.
        if (input.Length < HeaderSize)
            throw new CryptographicException("The encrypted text is too short.");
        byte[] plain = new byte[input.Length - HeaderSize];
        using AesGcm aes = new(DeriveKey(password, input.AsSpan(0, SaltSize)), TagSize);
        // A wrong password or any changed byte fails the tag check and throws a
        // CryptographicException.
        aes.Decrypt(input.AsSpan(SaltSize, NonceSize), input.AsSpan(HeaderSize), input.AsSpan(SaltSize + NonceSize, TagSize), plain);
        return JsonSerializer.Deserialize<T>(plain)!;
    }

    private static byte[] DeriveKey(string password, ReadOnlySpan<byte> salt)
        => Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
}

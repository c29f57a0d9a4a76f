using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MimeNex.Configuration;

namespace MimeNex.Licensing
{
  /// <summary>
  /// Base class for licenses stored in a license file.
  /// </summary>
  /// <remarks>
  /// A key has 24 characters of the alphabet A-Z and 2-7 (5 bits each, 15 bytes): the product id
  /// (2 bytes), the customer id (4 bytes), one reserved byte and an 8-byte signature over the
  /// first 7 bytes. A key of another product, a malformed key or an empty key is not valid.
  /// </remarks>
  /// <typeparam name="TLicense">License type</typeparam>
  /// <typeparam name="TContext">Context type</typeparam>
  public abstract class LicenseBase<TLicense, TContext> : ILicense
    where TLicense : LicenseBase<TLicense, TContext>, new()
    where TContext : ILicenseContext, new()
  {
    private const int KeyLength = 24;
    private const string KeyAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
    private const string SignatureSecret = "<license-secret>";

    private static TLicense instance;

    private string directory;

    /// <summary>
    /// Initializes a new instance with an empty key.
    /// </summary>
    protected LicenseBase()
    {
      Key = "";
    }

    /// <summary>
    /// Gets the license loaded from the license file, or an empty license if there is none.
    /// </summary>
    public static TLicense Instance
    {
      get
      {
        if (instance == null)
        {
          var context = new TContext();
          foreach (var searchDirectory in context.SearchDirectories)
          {
            if (File.Exists(Path.Combine(searchDirectory, context.FileName)))
            {
              instance = ConfigManager.LoadFile<TLicense>(searchDirectory, context.FileName) ?? new TLicense();
              instance.directory = searchDirectory;
              return instance;
            }
          }
          instance = ConfigManager.LoadFile<TLicense>(context.Directory, context.FileName) ?? new TLicense();
        }
        return instance;
      }
    }

    /// <summary>
    /// Gets or sets license key.
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Gets customer id, or 0 if the license is not valid.
    /// </summary>
    public int CustomerId
    {
      get
      {
        var data = Decode(Key);
        return IsValid(data) ? BitConverter.ToInt32(data, 2) : 0;
      }
    }

    /// <summary>
    /// Determines if license is valid.
    /// </summary>
    /// <returns>true if license is valid; othewise false.</returns>
    public bool IsValid()
    {
      return IsValid(Decode(Key));
    }

    /// <summary>
    /// Gets available license features.
    /// </summary>
    /// <returns>Available license features.</returns>
    public virtual List<string> GetFeatures()
    {
      return new List<string>();
    }

    /// <summary>
    /// Saves license file.
    /// </summary>
    public void SaveFile()
    {
      var context = new TContext();
      ConfigManager.SaveFile(this, directory ?? context.Directory, context.FileName);
    }

    private static bool IsValid(byte[] data)
    {
      if (data == null)
      {
        return false;
      }
      if (BitConverter.ToUInt16(data, 0) != new TContext().ProductId)
      {
        return false;
      }
      using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SignatureSecret)))
      {
        var signature = hmac.ComputeHash(data, 0, 7);
        for (var i = 0; i < 8; i++)
        {
          if (signature[i] != data[7 + i])
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Decodes a key into its 15 bytes, or null if the key is malformed.
    /// </summary>
    private static byte[] Decode(string key)
    {
      if (key == null || key.Length != KeyLength)
      {
        return null;
      }
      var data = new byte[KeyLength * 5 / 8];
      var buffer = 0;
      var bits = 0;
      var index = 0;
      foreach (var c in key)
      {
        var value = KeyAlphabet.IndexOf(c);
        if (value == -1)
        {
          return null;
        }
        buffer = (buffer << 5) | value;
        bits += 5;
        if (bits >= 8)
        {
          bits -= 8;
          data[index++] = (byte)(buffer >> bits);
          buffer &= (1 << bits) - 1;
        }
      }
      return data;
    }
  }
}

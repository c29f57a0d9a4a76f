using System.Collections.Generic;

namespace MimeNex.Licensing
{
  /// <summary>
  /// Minimal interface for license entities.
  /// </summary>
  public interface ILicense
  {
    /// <summary>
    /// Gets or sets license key.
    /// </summary>
    string Key { get; set; }

    /// <summary>
    /// Get customer id.
    /// </summary>
    int CustomerId { get; }

    /// <summary>
    /// Determines if license is valid.
    /// </summary>
    /// <returns>true if license is valid; othewise flase.</returns>
    bool IsValid();

    /// <summary>
    /// Gets available license features.
    /// </summary>
    /// <returns>Available license features.</returns>
    List<string> GetFeatures();

    /// <summary>
    /// Saves license file.
    /// </summary>
    void SaveFile();
  }
}

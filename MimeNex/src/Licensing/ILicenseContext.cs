using System;
using System.IO;

namespace MimeNex.Licensing
{
  /// <summary>
  /// Provides license context.
  /// </summary>
  public interface ILicenseContext
  {
    /// <summary>
    /// Gets list of search directories which should be scanned for license files.
    /// </summary>
    string[] SearchDirectories { get; }

    /// <summary>
    /// Gets directory name of license file.
    /// </summary>
    string Directory { get; }

    /// <summary>
    /// Gets filename of license file.
    /// </summary>
    string FileName { get; }

    /// <summary>
    /// Gets product code of product file.
    /// </summary>
    int ProductId { get; }

    /// <summary>
    /// Gets version of product.
    /// </summary>
    Version ProductVersion { get; }
  }
}

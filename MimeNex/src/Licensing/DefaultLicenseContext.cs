using System;
using System.IO;

namespace MimeNex.Licensing
{
  /// <summary>
  /// Provides the default license context: the license file lies beside the program.
  /// </summary>
  public class DefaultLicenseContext : ILicenseContext
  {
    /// <summary>
    /// Gets list of search directories which should be scanned for license files.
    /// </summary>
    public virtual string[] SearchDirectories
    {
      get { return new string[0]; }
    }

    /// <summary>
    /// Gets directory name of license file.
    /// </summary>
    public virtual string Directory
    {
      get { return App.Directory; }
    }

    /// <summary>
    /// Gets filename of license file, e.g. "tool.lic" for "tool.exe".
    /// </summary>
    public virtual string FileName
    {
      get { return Path.GetFileNameWithoutExtension(App.FullPath) + ".lic"; }
    }

    /// <summary>
    /// Gets product code of product file.
    /// </summary>
    public virtual int ProductId
    {
      get { return 0; }
    }

    /// <summary>
    /// Gets version of product.
    /// </summary>
    public virtual Version ProductVersion
    {
      get { return App.GetAssembly().GetName().Version; }
    }
  }
}

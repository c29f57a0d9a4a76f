namespace MimeNex.Configuration
{
  /// <summary>
  /// Minimal interface for config entities.
  /// </summary>
  public interface IConfigContext
  {
    /// <summary>
    /// Gets list of search directories which should be scanned for config files.
    /// </summary>
    string[] SearchDirectories { get; }

    /// <summary>
    /// Gets directory name of configuration file.
    /// </summary>
    string Directory { get; }

    /// <summary>
    /// Gets filename oc configuration file.
    /// </summary>
    string FileName { get; }
  }
}

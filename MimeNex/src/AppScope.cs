using System.IO;

namespace MimeNex
{
  /// <summary>
  /// Provides application scopes.
  /// </summary>
  public enum AppScope
  {
    /// <summary>
    /// System Scope.
    /// </summary>
    System,

    /// <summary>
    /// Session Scope.
    /// </summary>
    Session,

    /// <summary>
    /// Path Scope.
    /// </summary>
    Path,
  }
}

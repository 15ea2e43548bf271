/*
 * Ranks log severities with explicit values from Message 0 to FatalError 3.
 */
namespace Melmelix.Logic
{
  public enum LogLevel
  {
    Message = 0,
    Warning = 1,
    Error = 2,
    FatalError = 3,
  }
}

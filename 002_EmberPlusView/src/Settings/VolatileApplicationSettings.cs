using System.Collections.Generic;
using System.Linq;

namespace EmberPlusView.Settings
{
  /// <summary>
  /// Delivers the settings of for the application.
  /// </summary>
  public sealed class VolatileApplicationSettings
  {    
    /// <summary>
    /// Gets or sets a value indicating whether logging to console is enabled.
    /// </summary>
    public bool IsConsoleLogEnabled
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether XML console output is enabled.
    /// </summary>
    public bool IsXmlConsoleOutputEnabled
    {
      get;
      set;
    }

    /// <summary>
    /// Gets a <see cref="VolatileApplicationSettings"/> from an application's <paramref name="args"/>.
    /// </summary>
    /// <param name="args">The command line arguments.</param>
    /// <returns>
    /// The application settings.
    /// </returns>
    public static VolatileApplicationSettings FromCommandLine(IEnumerable<string> args)
    {
      var settings = new VolatileApplicationSettings();
      // Options may use a leading - or /, are case-insensitive, and have every leading and
      // trailing dash and slash removed, so "--NoConsole/" matches.
      var options = args.Where(arg => arg.StartsWith("-") || arg.StartsWith("/")).Select(arg => arg.Trim(new char[] { '/', '-' }).ToLower());

      foreach (var option in options)
      {
        // Unknown options are ignored silently.
        switch (option)
        {
          case "noconsole":
          {
            settings.IsConsoleLogEnabled = false;
          }

          break;
        }
      }

      return settings;
    }

    /// <summary>
    /// Prevents a default instance of the <see cref="VolatileApplicationSettings"/> class from being created.
    /// </summary>
    private VolatileApplicationSettings()
    {
      // Both outputs default to enabled; only console logging can be switched off from the command
      // line.
      IsConsoleLogEnabled = true;
      IsXmlConsoleOutputEnabled = true;
    }
  }
}

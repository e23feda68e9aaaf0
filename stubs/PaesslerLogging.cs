// Stand-in for Paessler.Logging (Paessler's PRTG library), which no registry serves:
// only the members that Utils.CreateLogger and Utils.HandleException call.
using System;
using System.IO;

namespace Paessler.Logging {
  public class Logger {
    private readonly string path;
    private readonly bool enabled;

    public Logger(string path, bool enabled) {
      this.path = path;
      this.enabled = enabled;
    }

    public void Error(string message, Exception e) {
      if (enabled) {
        File.AppendAllText(path, DateTime.Now + " ERROR " + message + Environment.NewLine + e + Environment.NewLine);
      }
    }
  }
}

/*
 * Holds shared helpers for a sensor program. They parse strings into other types through a
 * reflected Parse method, create per-sensor counter XML files and append timestamped debug blocks.
 * They also convert Unix times and set up the logger, the configuration and error messages.
 * LoadConfig registers the command-line options and parses them into Config.Instance, and
 * CreateLogger then reads the debug option from that configuration. HandleException maps server
 * communication exceptions to short messages and logs the details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NetApp.Manage;
using Paessler.Config;
using Paessler.Logging;

namespace NetAppUtils {
  public static class Utils {
    /// <summary>
    /// HandleException returns this text for authentication failures.
    /// </summary>
    public static readonly string ExceptionAuthenticationError =
        "The sensor could not authenticate against the server. Check your credentials in the settings " +
        "of the sensor or the parent object, or check the sensor log for more information";

    public static T Convert<T>(string value) {
      return Convert<T>(value, "[undefined]");
    }

    public static T Convert<T>(string value, string fieldName) {
      try {
        // Looks up a public static Parse(string) on T and invokes it, so Convert<int>("42") gives
        // 42. A type without such a method, or a parse that throws, ends in the catch, which
        // reports the value, the field name and the target type.
        return (T) typeof(T).GetMethod("Parse", new Type[] { typeof(string) }).Invoke(null, new Object[] { value });
      } catch (Exception) {
        throw new Exception("CONVERSION FAILED - failed to convert value \"" + value + "\" of field \"" + fieldName +
                            "\" to \"" + typeof(T).Name + "\".");
      }
    }

    public static T GetAs<T>(this Dictionary<string, string> dict, string key) {
      // The dictionary lookup runs before Convert, so a missing key throws KeyNotFoundException
      // rather than the conversion message.
      return Convert<T>(dict[key], key);
    }

    public static SensorSetting findCounterHistory(string path, string fileName) {
      // An existing file is wrapped as it is. Otherwise CreateDirectory, which does nothing for an
      // existing directory, runs before CreateFile. path must end with a separator because it is
      // joined directly to the file name.
      if (Directory.Exists(path) && File.Exists(path + fileName + ".xml")) {
        return new SensorSetting(path, fileName);
      } else {
        try {
          Directory.CreateDirectory(path);
          var created = new SensorSetting(path, fileName);
          created.CreateFile();
          return created;
        } catch (Exception e) {
          throw new Exception("Failed creating new counter file", e);
        }
      }
    }

    public static void WriteDebug(string path, string text) {
      try {
        // Both branches write the same block: local timestamp, separator line, text, separator
        // line. text needs its own trailing newline for the closing separator to start a new line.
        if (File.Exists(path)) {
          var builder = new StringBuilder();
          builder.AppendFormat("Date {0} \n", DateTime.Now);
          builder.AppendFormat("=========================================== \n");
          builder.Append(text);
          builder.AppendFormat("=========================================== \n");
          File.AppendAllText(path, builder.ToString());
        } else {
          var builder = new StringBuilder();
          builder.AppendFormat("Date {0} \n", DateTime.Now);
          builder.AppendFormat("=========================================== \n");
          builder.Append(text);
          builder.AppendFormat("=========================================== \n");
          File.WriteAllText(path, builder.ToString());
        }
      } catch (Exception e) {
        throw new Exception("Could not create log-file.", e);
      }
    }

    public static DateTime FromUnixTime(this long unixTime) {
      var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      // Counts seconds from the UTC epoch, so 86400 gives midnight UTC one day after it; the
      // result has Kind Utc.
      return epoch.AddSeconds(unixTime);
    }

    public static long ToUnixTime(this DateTime date) {
      var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      // Local and unspecified times are shifted to UTC first. Convert.ToInt64 rounds fractional
      // seconds to the nearest whole number with ties to even, so 2.5 becomes 2.
      return System.Convert.ToInt64((date.ToUniversalTime() - epoch).TotalSeconds);
    }

    /// <summary>
    /// Create new instance of logger
    /// </summary>
    public static Logger CreateLogger(Config cfg) {
      var debugPath = cfg["debug"] as string;
      // Without a debug option, the logger is built with no path.
      if (debugPath == null) {
        return new Logger(null, false);
      }
      // Every ".txt" in the path is replaced, so "sensor.txt" logs to "sensor.log".
      return new Logger(debugPath.Replace(".txt", ".log"), true);
    }

    /// <summary>
    /// Load all needed parameters
    /// </summary>
    public static void LoadConfig(string[] args) {
      string invalidArg = "";
      var cfg = Config.Instance;
      // The options are registered before parseArguments runs. Port is bounded to 1–65535 with a
      // default of 443; HTTPS and Timeout default to 1 and 60.
      cfg.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true, true));
      cfg.Items.Add(new ConfigItem("User", "user", "The user to login", true, true));
      cfg.Items.Add(new ConfigItem("Password", "password", "The password for login", true, true));
      cfg.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 443) { Minimum = 1, Maximum = 65535 });
      cfg.Items.Add(new ConfigItemInteger("HTTPS", "https", "Use secure connection via HTTPS", 1));
      cfg.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));
      cfg.Items.Add(new ConfigItem("Debug", "debug", "Path to debug log", false, true));
      cfg.Items.Add(new ConfigItem("Cache", "cache", "Path to cache directory", false, true));
      cfg.Items.Add(new ConfigItem("SensorID", "sensorid", "The ID of the sensor", true, true));
      cfg.parseArguments(args, out invalidArg);
      // Any invalid argument text the parser reports raises an exception that lists it.
      if (invalidArg != "") {
        throw new Exception("Invalid arguments: " + invalidArg);
      }
    }

    /// <summary>
    /// Handles exception from server communication
    /// </summary>
    public static string HandleException(Exception e, Logger log) {
      string message;

      // The first matching exception type picks the message; any other exception falls back to its
      // own message.
      if (e is TimeoutException) {
        message = "Request timed out";
      } else if (e is NaAuthException) {
        message = ExceptionAuthenticationError;
      } else if (e is NaApiFailedException) {
        message = "API call failed";
      } else if (e is NaProtocolException) {
        message = "Protocol error";
      } else {
        message = "Error: " + e.Message;
      }

      // Logging is skipped when log is null. The caller gets only the short message, while the log
      // also records the original message and the exception.
      log?.Error(message + ": " + e.Message, e);
      return message;
    }
  }
}

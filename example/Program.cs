/*
 * Loads the command-line config, then keeps a per-sensor "lastrun" counter of Unix seconds in a
 * history under the "cache" folder, or the temp folder when that is unset. Each run prints the
 * previous run time and the seconds since it, or a first-run note, then stores the current time.
 * The printed text is also sent to Utils.WriteDebug when "debug" is set. Any exception becomes a
 * message from Utils.HandleException and exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetAppUtils;
using Paessler.Config;
using Paessler.Logging;

namespace Example {
  public static class Program {
    public static int Main(string[] args) {
      // The logger starts as null so that a failure in LoadConfig or CreateLogger still reaches
      // HandleException, which then gets a null logger.
      Logger log = null;
      try {
        Utils.LoadConfig(args);
        var cfg = Config.Instance;
        log = Utils.CreateLogger(cfg);
        var history = Utils.findCounterHistory(cfg["cache"] as string ?? Path.GetTempPath(), cfg["sensorid"] as string);
        var now = DateTime.UtcNow.ToUnixTime();
        var results = new List<ResultCounter>();
        if (history.CounterExists("lastrun")) {
          var last = history.GetCounter<long>("lastrun");
          results.Add(new ResultCounter("Previous run", last.FromUnixTime().ToString("u")));
          // For example, a last run of 1000 and a current time of 1060 print "60".
          results.Add(new ResultCounter("Seconds since", (now - last).ToString()));
          history.SetCounter("lastrun", now.ToString());
        } else {
          results.Add(new ResultCounter("Previous run", "none, this is the first run"));
          history.AddCounter("lastrun", now.ToString());
        }
        var text = "";
        foreach (var result in results) {
          text += result.Name + ": " + result.Result + "\n";
        }
        Console.Write(text);
        if (cfg["debug"] is string debug) {
          Utils.WriteDebug(debug, text);
        }
        return 0;
      } catch (Exception e) {
        Console.WriteLine(Utils.HandleException(e, log));
        return 1;
      }
    }
  }
}

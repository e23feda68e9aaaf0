/*
 * xUnit tests for NetAppUtils: GetAs field parsing, the file-backed counter history, debug-file
 * writing, Unix time conversion, and the argument loading, logger and exception messages built on
 * the shared Config.Instance. Tests that touch files use fresh temp paths named by a new GUID, so
 * runs never share files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetApp.Manage;
using Paessler.Config;
using Xunit;

namespace NetAppUtils.Tests {
  public class UtilsTests {
    /// <summary>
    /// The trailing "/" lets tests build file paths by plain concatenation, as in dir + "1001.xml".
    /// </summary>
    public static string NewFolder() {
      return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
    }

    [Fact]
    public void GetAsParsesOrNamesTheField() {
      var dict = new Dictionary<string, string> { { "port", "8443" }, { "bad", "x" } };
      Assert.Equal(8443, dict.GetAs<int>("port"));
      // "x" is not an int, so the message must start with CONVERSION FAILED and name the field.
      var e = Assert.Throws<Exception>(() => dict.GetAs<int>("bad"));
      Assert.StartsWith("CONVERSION FAILED", e.Message);
      Assert.Contains("field \"bad\"", e.Message);
    }

    [Fact]
    public void CounterHistoryKeepsCounters() {
      var dir = NewFolder();
      // The folder is not created first, so findCounterHistory has to create it along with dir +
      // "1001.xml" before any counter is added.
      var history = Utils.findCounterHistory(dir, "1001");
      Assert.True(File.Exists(dir + "1001.xml"));
      Assert.False(history.CounterExists("lastrun"));
      history.AddCounter("lastrun", "5");
      history.SetCounter("lastrun", "7");
      // A second history read from the same file must see 7, so SetCounter has to reach the file.
      var again = Utils.findCounterHistory(dir, "1001");
      Assert.True(again.CounterExists("lastrun"));
      Assert.Equal(7L, again.GetCounter<long>("lastrun"));
      // AddCounter throws on a name that exists and SetCounter throws on one that does not.
      Assert.Throws<Exception>(() => again.AddCounter("lastrun", "1"));
      Assert.Throws<Exception>(() => again.SetCounter("other", "1"));
    }

    [Fact]
    public void CounterExistsRenewsABrokenFile() {
      var dir = NewFolder();
      Directory.CreateDirectory(dir);
      // CounterExists must report false on a file that is not XML instead of throwing, and the
      // history must still accept new counters afterwards.
      File.WriteAllText(dir + "1001.xml", "not xml");
      var history = Utils.findCounterHistory(dir, "1001");
      Assert.False(history.CounterExists("lastrun"));
      history.AddCounter("lastrun", "1");
      Assert.True(history.CounterExists("lastrun"));
    }

    [Fact]
    public void WriteDebugCreatesThenAppends() {
      var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
      // The braces check that the text is written as it is, not used as a format string.
      Utils.WriteDebug(file, "first {0}\n");
      Utils.WriteDebug(file, "second {x}\n");
      var text = File.ReadAllText(file);
      Assert.Contains("first {0}", text);
      Assert.Contains("second {x}", text);
    }

    [Fact]
    public void UnixTimeBothWays() {
      var date = new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc);
      // 1000000000 seconds and this UTC date are the same instant, checked in both directions.
      Assert.Equal(date, 1000000000L.FromUnixTime());
      Assert.Equal(1000000000L, date.ToUnixTime());
    }
  }

  public class ConfigTests {
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with the shared singleton
    /// emptied and LoadConfig has to register its items again.
    /// </summary>
    public ConfigTests() {
      Config.Instance.Items.Clear();
    }

    [Fact]
    public void LoadConfigReadsArguments() {
      Utils.LoadConfig(new[] { "-host=filer1", "-user=u", "-password=p", "-sensorid=1", "-port=8443" });
      Assert.Equal("filer1", Config.Instance["host"]);
      // The port is returned as an int, and the timeout, which is not given, keeps its default of
      // 60.
      Assert.Equal(8443, Config.Instance["port"]);
      Assert.Equal(60, Config.Instance["timeout"]);
      Assert.Equal("Error: x", Utils.HandleException(new Exception("x"), Utils.CreateLogger(Config.Instance)));
    }

    [Theory]
    [InlineData("-port=8443")]
    [InlineData("-host=h -user=u -password=p -sensorid=1 -port=70000")]
    public void LoadConfigRefusesBadArguments(string args) {
      var e = Assert.Throws<Exception>(() => Utils.LoadConfig(args.Split(' ')));
      Assert.StartsWith("Invalid arguments", e.Message);
    }

    [Fact]
    public void HandleExceptionLogsEachKind() {
      var dir = UtilsTests.NewFolder();
      Directory.CreateDirectory(dir);
      // The debug file is x.txt, but the assertion at the end reads x.log in the same folder,
      // where the logger writes.
      Utils.LoadConfig(new[] { "-host=h", "-user=u", "-password=p", "-sensorid=1", "-debug=" + dir + "x.txt" });
      var log = Utils.CreateLogger(Config.Instance);
      Assert.Equal("Request timed out", Utils.HandleException(new TimeoutException(), log));
      Assert.Equal(Utils.ExceptionAuthenticationError, Utils.HandleException(new NaAuthException("a"), log));
      Assert.Equal("API call failed", Utils.HandleException(new NaApiFailedException("a"), log));
      Assert.Equal("Protocol error", Utils.HandleException(new NaProtocolException("a"), log));
      Assert.Equal("Error: boom", Utils.HandleException(new Exception("boom"), log));
      // Only the plain exception's entry is checked in the log.
      Assert.Contains("Error: boom: boom", File.ReadAllText(dir + "x.log"));
    }
  }
}

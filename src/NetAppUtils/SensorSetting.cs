/*
 * Stores named counter values in one XML file per sensor. The file has a Counters root with one
 * Counter element per key, and the value is held in an attribute named after the key. Every read
 * or write first reloads the file into the shared in-memory document and then saves it, so callers
 * always see what is on disk. CreateFile or Utils.findCounterHistory must create the file before
 * AddCounter, SetCounter or GetCounter can work. CounterExists instead repairs a missing or
 * unreadable file through RenewFile.
 */
using System;
using System.Linq;
using System.Xml;

namespace NetAppUtils {
  public class SensorSetting {
    private readonly string fileName;
    private readonly XmlDocument localFile = new XmlDocument();
    private readonly string path;

    public SensorSetting(string path, string name) {
      fileName = name;
      // The directory and name are joined with no separator, so path must already end with one:
      // "cache\" and "42" give "cache\42.xml".
      this.path = path + fileName + ".xml";
    }

    public void AddCounter(string key, string value) {
      try {
        localFile.Load(path);
        // Only one Counter element may carry a given key; the catch below rethrows this duplicate
        // error keeping only its message.
        if (localFile.DocumentElement.ChildNodes.Cast<XmlElement>().Any(element => element.HasAttribute(key))) {
          throw new Exception("Duplicate counter in cache data");
        }

        var newCounter = localFile.CreateElement("Counter");
        var counterAttribute = localFile.CreateAttribute(key);
        counterAttribute.Value = value;
        newCounter.Attributes.Append(counterAttribute);
        localFile.DocumentElement.InsertAfter(newCounter, localFile.DocumentElement.LastChild);

        localFile.Save(path);
      } catch (Exception e) {
        throw new Exception("Error adding a counter: " + e.Message);
      }
    }

    public void SetCounter(string key, string value) {
      try {
        var counter = 0;
        localFile.Load(path);
        // Only the first element with the key is updated. No match raises an XmlException, which
        // the catch wraps; failures that are not XmlException pass through unwrapped.
        foreach (XmlElement childNode in localFile.DocumentElement.ChildNodes) {
          if (childNode.HasAttribute(key)) {
            childNode.SetAttribute(key, value);
            counter++;
            break;
          }
        }
        if (counter == 0) {
          throw new XmlException("No counter to update");
        }

        localFile.Save(path);
      } catch (XmlException e) {
        throw new Exception("Error in SetCounter: " + e.Message, e);
      }
    }

    public T GetCounter<T>(string key) {
      try {
        localFile.Load(path);
        XmlElement child = null;
        // The loop stops at the first element with the key. Parsing uses Utils.Convert, so T needs
        // a static Parse(string), and any failure is wrapped in one exception.
        foreach (XmlElement currentNode in localFile.DocumentElement.ChildNodes) {
          child = currentNode;
          if (child.HasAttribute(key)) {
            break;
          }
        }

        return Utils.Convert<T>(child.GetAttribute(key), "convert " + key);
      } catch (Exception e) {
        throw new Exception("Failed getting counter value", e);
      }
    }

    public void CreateFile() {
      try {
        if (System.IO.File.Exists(path)) {
          throw new Exception("File already exists");
        }

        var nodeDec = localFile.CreateXmlDeclaration("1.0", "UTF-8", null);
        localFile.AppendChild(nodeDec);

        var nodeRoot = localFile.CreateElement("Counters");
        localFile.AppendChild(nodeRoot);

        localFile.Save(path);
      } catch (Exception e) {
        throw new Exception("Could not create Counter-File: " + e.Message);
      }
    }

    public void RenewFile() {
      try {
        // Deleting a file that does not exist is not an error. A document already held in memory
        // is written back; otherwise a new empty Counters file is built.
        System.IO.File.Delete(path);
        if (localFile.HasChildNodes) {
          localFile.Save(path);
        } else {
          CreateFile();
        }
      } catch (Exception e) {
        throw new Exception("Could not create Counter-File", e);
      }
    }

    public bool CounterExists(string key) {
      var iteration = 0;
      // iteration grows only when RenewFile throws, so three failed repairs end in the exception
      // below.
      while (iteration < 3) {
        try {
          localFile.Load(path);
          return localFile.DocumentElement.ChildNodes.Cast<XmlElement>().Any(element => element.HasAttribute(key));
        } catch (Exception) {
          try {
            RenewFile();
          } catch (Exception) {
            iteration++;
          }
        }
      }
      throw new Exception("Failed loading Counter please delete file " + path);
    }
  }
}

/*
 * Holds a name paired with a result string; the parameterless constructor sets both to empty
 * strings.
 */
namespace NetAppUtils {
  public class ResultCounter {
    public ResultCounter() {
      Result = "";
      Name = "";
    }

    public ResultCounter(string name, string result) {
      Result = result;
      Name = name;
    }

    public string Result { get; set; }
    public string Name { get; set; }
  }
}

// Stand-in for NetApp.Manage (NetApp's Manageability SDK), which no registry serves:
// only the exceptions that Utils.HandleException tells apart.
using System;

namespace NetApp.Manage {
  public class NaAuthException : Exception {
    public NaAuthException(string message) : base(message) { }
  }

  public class NaApiFailedException : Exception {
    public NaApiFailedException(string message) : base(message) { }
  }

  public class NaProtocolException : Exception {
    public NaProtocolException(string message) : base(message) { }
  }
}

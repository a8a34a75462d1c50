/*
 * Exception for load failures, whose message is given directly or built by String.Format.
 */
using System;
namespace thrtsMapEditor.CM
{
  class LoadException : Exception
  {
    public LoadException(string message)
      : base(message)
    {
    }

    public LoadException(string format, params object[] arg)
      : base(String.Format(format, arg))
    {
    }
  }
}

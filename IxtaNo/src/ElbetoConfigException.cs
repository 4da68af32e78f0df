/*
 * Exception type thrown by the configuration reader for missing or unconvertible values, with the
 * standard three constructors.
 */
using System;

namespace IxtaNo
{
	public class ElbetoConfigException : ApplicationException
  {
    public ElbetoConfigException()
      : base()
    {}
    public ElbetoConfigException(string message)
      : base(message)
      {}
    public ElbetoConfigException(string message, System.Exception inner)
      : base(message, inner)
      {}
  
  }
}

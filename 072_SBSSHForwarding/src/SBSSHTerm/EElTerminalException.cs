using System;
using System.Runtime.CompilerServices;

namespace SBSSHTerm
{
  /// <summary> 
  /// Represents an error arising when the terminal control is performing any action.
  /// </summary>
  public partial class EElTerminalException : Exception {
     /// <summary> 
     /// Initializes a new instance of the class.
     /// </summary>
     public EElTerminalException(){}
     
     /// <summary> 
     /// Initializes a new instance of the class with the specified description.
     /// </summary>
     /// <param name="message">A description for the error.</param>
     public EElTerminalException(string message): base(message){}
     
     /// <summary> 
     /// Initializes a new instance of the class with the specified description and inner exception.
     /// </summary>
     /// <param name="message">A description for the error.</param>
     /// <param name="innerException">The original exception that caused the error in the application.</param>
     public EElTerminalException(string message, Exception innerException): base(message, innerException){}
  }
}

/*
 * Exception type used to report work item action failures with a message.
 */
using System;

namespace RentaRel.VSTS {

  public class EWorkItemException : Exception {
    public EWorkItemException(string Message) : base(Message) {}
  }

}

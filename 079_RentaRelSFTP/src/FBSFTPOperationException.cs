/*
 * Single exception type that every FBSFTPObject operation uses to wrap failures, so the SFTP
 * actions can catch one type, report its message and return false.
 */
using System;
using System.Runtime.Serialization;
using RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
    [Serializable]
    public class FBSFTPOperationException : ActionException
    {
        public FBSFTPOperationException()
        {
        }

        public FBSFTPOperationException(string message) : base(message)
        {
        }

        public FBSFTPOperationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor required by the [Serializable] attribute; everything is passed
        /// to the base.
        /// </summary>
        protected FBSFTPOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

    }
}

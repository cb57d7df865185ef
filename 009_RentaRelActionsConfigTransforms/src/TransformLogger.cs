/*
 * Adapts the transformation library's logging interface to the custom action context, turning each
 * call into one SendLogMessage. Messages and sections are sent as Success, warnings as Warning,
 * and errors and exceptions as Fail. Only the overloads that take a MessageType filter anything:
 * Verbose messages are dropped unless verbose was set at construction, while the untyped overloads
 * always send. Messages are composite format strings filled from messageArgs by string.Format, so
 * literal braces must be doubled or formatting throws.
 */
using System;
using RentaRel.CustomActionApi.Interop;
using Microsoft.Web.XmlTransform;

namespace RentaRel.Actions.ConfigTransforms
{
    internal class TransformLogger : IXmlTransformationLogger
    {
        /// <summary>
        /// Set once at construction from the action's Verbose property; it gates only the typed
        /// overloads.
        /// </summary>
        private bool _verbose;
        private ICustomActionExecuteContext _context;
         
        public TransformLogger(bool verbose, ICustomActionExecuteContext context)
        {
            _verbose = verbose;
            _context = context;
        }

        public void EndSection(MessageType type, string message, params object[] messageArgs)
        {
            // Example: with _verbose false, a Verbose section end is dropped but a Normal one is
            // still sent.
            if (type == MessageType.Verbose && !_verbose)
                return;

            _context.SendLogMessage(string.Format(message, messageArgs), StatusType.Success);
        }

        public void EndSection(string message, params object[] messageArgs)
        {
            _context.SendLogMessage(string.Format(message, messageArgs), StatusType.Success);
        }

        public void LogError(string file, int lineNumber, int linePosition, string message, params object[] messageArgs)
        {
            // The caller's message is formatted first, then embedded as the fourth field, e.g.
            // File : a.config, LineNo: 3, LinePos : 5, Message : ...
            _context.SendLogMessage(string.Format("File : {0}, LineNo: {1}, LinePos : {2}, Message : {3}", file, lineNumber, linePosition, string.Format(message, messageArgs)),StatusType.Fail);
        }

        public void LogError(string file, string message, params object[] messageArgs)
        {
            _context.SendLogMessage(string.Format("File : {0} , Message : {1}",file, string.Format(message, messageArgs)), StatusType.Fail);
        }

        public void LogError(string message, params object[] messageArgs)
        {
            _context.SendLogMessage(string.Format(message, messageArgs), StatusType.Fail);
        }

        public void LogErrorFromException(Exception ex, string file, int lineNumber, int linePosition)
        {
            // ex.ToString() already includes the type name, message and stack trace, so the full
            // exception detail goes into one log entry.
            _context.SendLogMessage(string.Format("File : {0}, LineNo: {1}, LinePos : {2}, Excepton : {3} - {4}", file, lineNumber, linePosition, ex.GetType().Name, ex.ToString()), StatusType.Fail);
        }

        public void LogErrorFromException(Exception ex, string file)
        {
            _context.SendLogMessage(string.Format("File : {0}, Excepton : {1} - {2}", file , ex.GetType().Name, ex.ToString()), StatusType.Fail);
        }

        public void LogErrorFromException(Exception ex)
        {
            _context.SendLogMessage(string.Format("Excepton : {0} - {1}",ex.GetType().Name, ex.ToString()), StatusType.Fail);
        }

        public void LogMessage(MessageType type, string message, params object[] messageArgs)
        {
            // Shares the verbose gate with the section overloads, then delegates to the untyped
            // overload for formatting and sending.
            if (type == MessageType.Verbose && !_verbose)
                return;

            LogMessage(message, messageArgs);
        }

        public void LogMessage(string message, params object[] messageArgs)
        {
            _context.SendLogMessage(string.Format(message, messageArgs), StatusType.Success);
        }

        public void LogWarning(string file, int lineNumber, int linePosition, string message, params object[] messageArgs)
        {
            _context.SendLogMessage(string.Format("File: {0}, LineNumber: {1}, LinePosition: {2}, Message: {3}", file, lineNumber, linePosition, string.Format(message, messageArgs)), StatusType.Warning);
        }

        public void LogWarning(string file, string message, params object[] messageArgs)
        {
            _context.SendLogMessage(string.Format("File: {0}, Message: {1}", file, string.Format(message, messageArgs)), StatusType.Warning);
        }

        public void LogWarning(string message, params object[] messageArgs)
        {
            _context.SendLogMessage(string.Format(message, messageArgs), StatusType.Warning);
        }

        public void StartSection(MessageType type, string message, params object[] messageArgs)
        {
            if (type == MessageType.Verbose && !_verbose)
                return;

            StartSection(message, messageArgs);
        }

        public void StartSection(string message, params object[] messageArgs)
        {
            // Sections have no nesting or indentation here; a start is logged as an ordinary
            // Success message.
            _context.SendLogMessage(string.Format(message, messageArgs), StatusType.Success);
        }
    }
}

/*
 * Defines an empty evaluator object, a pair of exceptions for expression errors, and a variable
 * node that reads and writes its value through its evaluator. Calculation errors always carry code
 * 135170.
 */
using System;
using System.Collections.Concurrent;
using SBUtils;

namespace SBExprEval
{
    public class TElExprEvalObject
    {
        public TElExprEvalObject()
        {
        }
    }

    /// <summary>
    /// Passes the error code on with 0 as the second base argument, and ignores Dummy.
    /// </summary>
    public class EElExprEvalError : ESecureBlackboxError
    {
        public EElExprEvalError(TElExprEvalObject Dummy, int AErrorCode, String Msg, String Args) : base(AErrorCode, 0, Msg, Args)
        {
        }


        public EElExprEvalError(TElExprEvalObject Dummy, int AErrorCode, String Msg, String Arg1, String Arg2) : base(AErrorCode, 0, Msg, Arg1, Arg2)
        {
        }
    }

    /// <summary>
    /// Callers choose only the message and arguments, because the code is fixed.
    /// </summary>
    internal class EElExprCalcError : EElExprEvalError
    {
        public EElExprCalcError(TElExprEvalObject Dummy, String Msg, String Args) : base(Dummy, 135170, Msg, Args)
        {
        }


        public EElExprCalcError(TElExprEvalObject Dummy, String Msg, String Arg1, String Arg2) : base(Dummy, 135170, Msg, Arg1, Arg2)
        {
        }
    }

    internal class TElVariableExpNode : TElParametrizedExpNode
    {
        /// <summary>
        /// Looks the value up on every call by object name, name and current parameters, so nothing
        /// is cached.
        /// </summary>
        public override object GetValue()
        {
	        TElVariableExpNode Node = this;
            return FEvaluator.GetVariableValue(Node.ObjectName, Node.Name, Node.GetParameters());
        }

        /// <summary>
        /// Writes through the evaluator using the same three values that GetValue reads with.
        /// </summary>
        public virtual void SetValue(object Value)
        {
	        TElVariableExpNode Node = this;
            FEvaluator.SetVariableValue(Node.ObjectName, Node.Name, Node.GetParameters(), Value);
        }

        public TElVariableExpNode(TElCustomExpressionEvaluator aEvaluator, int BegPos, int EndPos, String FullName) : 
            base(aEvaluator, BegPos, EndPos, FullName)
        {
        }
    }
}

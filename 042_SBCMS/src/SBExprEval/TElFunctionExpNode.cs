/*
 * Evaluates a function call in an expression tree by handing it to the owning evaluator.
 */
namespace SBExprEval {
using System.Runtime.InteropServices;

internal class TElFunctionExpNode : TElParametrizedExpNode
{
    public override object GetValue()
    {
        TElFunctionExpNode _ = this;
        // The parameters are evaluated first, then passed with the object and function names.
        return _.FEvaluator.GetFunctionResult(_.ObjectName, _.Name, _.GetParameters());
    }

    public TElFunctionExpNode(TElCustomExpressionEvaluator aEvaluator, int BegPos, int EndPos, string FullName) : base(aEvaluator, BegPos, EndPos, FullName)
    {
    }
}
}

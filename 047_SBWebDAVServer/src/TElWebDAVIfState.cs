/*
 * Stores one condition of an If header: its kind, a boolean flag and a value string, all fixed at
 * construction and exposed read-only. Destroy clears the value before the base cleanup.
 */
using SBUtils;
using SBStrUtils;

namespace SBWebDAVServer
{
    public class TElWebDAVIfState : TSBDisposableBase
    {
        protected internal TSBWebDAVIfStateType FType;
        protected internal bool FCondition;
        protected internal string FValue;

        public TElWebDAVIfState(TSBWebDAVIfStateType AType, bool Condition, string Value)
        {
            FType = AType;
            FCondition = Condition;
            FValue = Value;
        }

        public override void  Destroy()
        {
            FValue = "";
            base.Destroy();
        }


        public TSBWebDAVIfStateType AType { get { return FType; } }

        public bool Condition { get { return FCondition; } }

        public string Value { get { return FValue; } }
    }
}

/*
 * Persistent commission amount in tblMobilePlanCommission for one combination of call spend, plan
 * and term. Fields exposes those three reference paths, so a criteria can match a row to a
 * contract's choices, such as Fields.Plan == plan & Fields.Term == term & Fields.CallSpend ==
 * spend.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMobilePlanCommission")]
    public class MobilePlanCommission : BaseObject
    {
        public MobilePlanCommission(Session session) : base(session)
        {
        }

        MobilePlanCallSpend fCallSpend;
        public MobilePlanCallSpend CallSpend { get { return fCallSpend; } set { SetPropertyValue(nameof(CallSpend), ref fCallSpend, value); } }
        MobilePlan fPlan;
        public MobilePlan Plan { get { return fPlan; } set { SetPropertyValue(nameof(Plan), ref fPlan, value); } }
        MobilePlanTerm fTerm;
        public MobilePlanTerm Term { get { return fTerm; } set { SetPropertyValue(nameof(Term), ref fTerm, value); } }
        decimal fAmount;
        /// <summary>
        /// The amount for the whole combination, stored as given.
        /// </summary>
        public decimal Amount { get { return fAmount; } set { SetPropertyValue(nameof(Amount), ref fAmount, value); } }

        public static FieldsClass Fields { get; } = new FieldsClass();

        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            /// <summary>
            /// These are paths to the reference properties themselves, so comparing one with a
            /// persistent object compares by key.
            /// </summary>
            public OperandProperty CallSpend => new OperandProperty(GetNestedName("CallSpend"));
            public OperandProperty Plan => new OperandProperty(GetNestedName("Plan"));
            public OperandProperty Term => new OperandProperty(GetNestedName("Term"));
        }
    }
}

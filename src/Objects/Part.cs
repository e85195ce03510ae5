/*
 * Persistent part in tblPart identified by a Code. Fields adds the Code path, which
 * Material.Fields nests as "Part.Code".
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblPart")]
    public class Part : BaseObject
    {
        public Part(Session session) : base(session)
        {
        }

        string fCode;
        public string Code { get { return fCode; } set { SetPropertyValue(nameof(Code), ref fCode, value); } }

        public static FieldsClass Fields { get; } = new FieldsClass();

        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            public OperandProperty Code => new OperandProperty(GetNestedName("Code"));
        }
    }
}

/*
 * Persistent material line in tblMaterial tying a Part to a Sale with a quantity, a comment and a
 * total gross profit. Fields reaches the part's own members through a nested path, so
 * Material.Fields.Part.Code builds "Part.Code".
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMaterial")]
    public class Material : BaseObject
    {
        public Material(Session session) : base(session)
        {
        }

        Sale fSale;
        public Sale Sale { get { return fSale; } set { SetPropertyValue(nameof(Sale), ref fSale, value); } }
        Part fPart;
        public Part Part { get { return fPart; } set { SetPropertyValue(nameof(Part), ref fPart, value); } }
        decimal fTotalGrossProfit;
        /// <summary>
        /// Stored as set; nothing here derives it from Quantity or the part.
        /// </summary>
        public decimal TotalGrossProfit { get { return fTotalGrossProfit; } set { SetPropertyValue(nameof(TotalGrossProfit), ref fTotalGrossProfit, value); } }
        string fComment;
        public string Comment { get { return fComment; } set { SetPropertyValue(nameof(Comment), ref fComment, value); } }
        decimal fQuantity;
        /// <summary>
        /// Decimal, so fractional quantities are allowed.
        /// </summary>
        public decimal Quantity { get { return fQuantity; } set { SetPropertyValue(nameof(Quantity), ref fQuantity, value); } }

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
            /// Fully qualified because inside Material the bare name Part binds to the Part
            /// property, not the Part class.
            /// </summary>
            public Expand.Data.Objects.Part.FieldsClass Part => new Expand.Data.Objects.Part.FieldsClass(GetNestedName("Part"));
            public OperandProperty Comment => new OperandProperty(GetNestedName("Comment"));
        }
    }
}

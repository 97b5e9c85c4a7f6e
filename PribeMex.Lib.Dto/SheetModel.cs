/*
 * Sheet row with sheet number, name, image text and the link instance it came from.
 */
namespace PribeMex.Lib.Dto
{
    public class SheetModel : ElementDataModel
    {
        public string SheetNumber { get; set; }

        public string SheetName { get; set; }

        public string SheetImage { get; set; }

        public int LinkInstanceId { get; set; }

        public string LinkInstanceName { get; set; }
    }
}

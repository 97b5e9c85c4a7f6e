/*
 * BaseModel subtype with no members; its type is the only thing it carries.
 */
namespace PribeMex.Lib.Dto
{
    public class FileSyncComplete : BaseModel
    {
    }
}

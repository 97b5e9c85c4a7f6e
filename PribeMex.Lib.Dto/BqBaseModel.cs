/*
 * Empty class with no members and no base type beyond object.
 */
namespace PribeMex.Lib.Dto
{
    public class BqBaseModel
    {
    }
}

/*
 * Empty common base that lets the different data models share one List<BaseModel>.
 */
namespace PribeMex.Lib.Dto
{
    public class BaseModel
    {
    }
}

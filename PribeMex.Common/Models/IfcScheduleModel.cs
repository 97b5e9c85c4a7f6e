/*
 * Gives IFC schedules their own type, adding no members to BaseScheduleModel.
 */
namespace PribeMex.Common.Models
{
    public class IfcScheduleModel : BaseScheduleModel
    {
    }
}

/*
 * Describes a project by id, name and address, together with the id of its workspace.
 */
namespace PribeMex.Lib.Dto
{
    public class ProjectModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int WorkspaceId { get; set; }
    }
}

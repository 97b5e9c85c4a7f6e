/*
 * Names a database by id, with an optional display name.
 */
namespace PribeMex.Lib.Dto
{
    public class DatabaseDetailModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        private string _displayName;

        /// <summary>
        /// Returns Name until a display name is set; setting null brings the fallback back.
        /// </summary>
        public string DisplayName
        {
            get => _displayName ?? Name;
            set => _displayName = value;
        }
    }
}

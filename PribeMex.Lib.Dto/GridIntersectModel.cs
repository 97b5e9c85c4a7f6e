/*
 * Holds the crossing point of two named grids, with an optional link instance.
 */
namespace PribeMex.Lib.Dto
{
    public class GridIntersectModel : BaseModel
    {
        public string GridNameA { get; set; }

        public string GridNameB { get; set; }

        /// <summary>
        /// The coordinates are nullable, so they can stay unset instead of defaulting to zero.
        /// </summary>
        public decimal? GridIntX { get; set; }

        public decimal? GridIntY { get; set; }

        public decimal? GridIntZ { get; set; }

        public string GridIntersectKey { get; set; }

        public string LinkInstanceName { get; set; }

        /// <summary>
        /// LinkInstanceId is a string here but an int on ElementModel.
        /// </summary>
        public string LinkInstanceId { get; set; }
    }
}

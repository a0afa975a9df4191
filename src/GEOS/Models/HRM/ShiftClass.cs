/*
 * A shift, by id and name, with its break time kept as text.
 */
namespace GEOS.Models.HRM {
    public class ShiftClass {
        public int Id { get; set; }
        public string Name { get; set; }
        public string BreakTime { get; set; }
    }
}

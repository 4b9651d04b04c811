/*
 * Pairs a WaypointField value with a string name in a small mutable value type, set together by
 * the constructor or separately through the properties.
 */
namespace SeeYouStructure.Implementations
{
    /// <summary>
    /// Being a struct, it is copied on assignment, so setting Field or Name on a copy leaves the
    /// original unchanged; a default instance has Field Unknown and a null Name.
    /// </summary>
    public struct WaypointFieldPair
    {
        private WaypointField field;
        private string name;

        public WaypointField Field
        {
            get { return field; }
            set { field = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public WaypointFieldPair(WaypointField field, string name)
        {
            this.field = field;
            this.name = name;
        }
    }
}

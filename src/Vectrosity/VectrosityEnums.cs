/*
 * Declares three enums, Joins, LineType and Visibility, each with explicit integer values counting
 * up from zero.
 */
namespace Vectrosity
{
    public enum Joins
    {
        Fill = 0,
        Weld = 1,
        None = 2,
    }

    public enum LineType
    {
        Continuous = 0,
        Discrete = 1,
        Points = 2,
    }

    public enum Visibility
    {
        Dynamic = 0,
        Static = 1,
        Always = 2,
        None = 3,
    }
}

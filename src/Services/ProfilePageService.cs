/*
 * Fixed option sets for profile fields such as city, eye color, living situation, habits and
 * degree, each numbered from 1 so that zero matches no named value.
 */
namespace MVCMongo.Services
{
    public enum CityEnum
    {
       Sunakohti=1,
       Thecho=2,
       Green=3
    }
    public enum EyeColorEnum
    {
        Black = 1,
        Blue = 2,
        Green = 3,
    }
    public enum LivingEnum
    {
        alone=1,
        kids=2,
        parents=3,
        pets=4,
        roommates=5,
        vistoften=6,
        party=7,
    }
    public enum HabitualEnum
    {
        Social=1,
        No=2,
        Daily=3,
    }
    public enum DegreeEnum
    {
        Associate=1,
        Bachelor=2,
        Master=3,
        PhD=4,
        Postdoctoral=5,
        Other=6,
    }
}

/*
 * Enumerates holidays; Unknown is ordinal zero and therefore the default value.
 */
using JalvaNor.Penguin.Scenes.General.BackFlip;

namespace JalvaNor.Penguin.Scenes.General.BackFlip.Holidays
{
    public enum Holiday
    {
        Unknown,
        Autumn,
        Christmas,
        Easter,
        Spring,
        Summer
    }

}

/*
 * Allowed counts for question popups, from one to eight, each valued as named.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum ShowQuestionPopupCountEnum
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8
    }
}

/*
 * Seconds an attentiveness question stays on screen before it counts as unanswered.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum DisappearQuestionPopupTimeEnum
    {
        fifteen = 15,
        thirty = 30,
        fortyfive = 45,
        sixty = 60
    }
}

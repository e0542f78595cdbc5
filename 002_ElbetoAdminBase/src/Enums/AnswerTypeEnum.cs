/*
 * Outcome of one attentiveness question.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum AnswerTypeEnum
    {
        Correct = 1,
        Wrong = 2,
        Idle = 3,
        NoResponse = 4
    }
}

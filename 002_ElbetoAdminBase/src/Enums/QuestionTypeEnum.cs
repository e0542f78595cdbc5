/*
 * Question types; only one, Numeric, is defined, with value 10.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum QuestionTypeEnum
    {
        Numeric = 10
    }
}

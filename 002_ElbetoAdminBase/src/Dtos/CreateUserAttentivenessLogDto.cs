/*
 * One answered, missed or timed-out attentiveness question as it is posted to the server.
 */
using Elbeto.Admin.Base.Enums;

namespace Elbeto.Admin.Base.Dtos
{
    public class CreateUserAttentivenessLogDto
    {
        public long? UserId { get; set; }
        public DateTime QuestionShownAt { get; set; }
        public AnswerTypeEnum AnswerType { get; set; }
        /// <summary>Seconds between showing the question and the answer.</summary>
        public int TimeTaken { get; set; }
        public LogForEnum ActivityType { get; set; }
    }
}

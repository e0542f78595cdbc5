/*
 * Stores attentiveness logs per user, each saved with a submitted flag, so unsubmitted logs can be
 * read on their own and other days can be deleted by flag.
 */
using System.Collections.Generic;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface IUserAttentivenessRepository : IDbOnlyService
    {
        void AddOrUpdate(CreateUserAttentivenessLogDto dto, bool isSubmited);
        List<Dictionary<string, object>> GetByUserId(long userId);
        void DeleteExceptToday(long userId, bool isSubmitted);
        void Truncate();
        List<Dictionary<string, object>> GetUnsubmittedLogs(long userId);
        void Delete(long userId);
    }

}

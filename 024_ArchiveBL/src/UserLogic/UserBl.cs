/*
 * Passes every storage and source-system operation on access settings straight to the user
 * repository and awaits it, with no checks, caching or transactions of its own. The only work done
 * here is setting the id argument on the entity before an update and copying list results into a
 * new List. Each method stands alone, so no call order is needed and the class keeps no state
 * beyond its injected dependencies.
 */
using Archive.BE.Auth;
using Archive.DAL.UsersRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Archive.BL.UserLogic
{
    public class UserBl : IUserBl
    {
        /// <summary>
        /// Every method delegates to this repository, and nothing here catches its exceptions, so
        /// they reach the caller unchanged.
        /// </summary>
        private readonly IUserRepository _userRepo;
        private readonly ICertificateRepository _certificateRepo;
        private readonly ILogger<UserBl> _logger;

        /// <summary>
        /// Dependencies are stored as given, with no null checks. A null repository only fails,
        /// with a NullReferenceException, on the first method call.
        /// </summary>
        public UserBl(IUserRepository userRepo, ICertificateRepository certificateRepo, ILogger<UserBl> logger)
        {
            _userRepo = userRepo;
            _certificateRepo = certificateRepo;
            _logger = logger;
        }

        /// <summary>
        /// Метод по добавлению параметров доступа в базу данных
        /// </summary>
        /// <param name="st">Параметры доступа к хранилищу</param>
        /// <returns>Возвращается уникальный идентификатор, полученный в результате добавляния записи</returns>
        public async Task<int> AddStorageAsync(Storage st)
        {
            return await _userRepo.AddStorageAsync(st);
        }

        /// <summary>
        /// Метод по добавлению параметров доступа к информационной системе в базу данных
        /// </summary>
        /// <param name="system">Параметры доступа к информацонной системе</param>
        /// <returns>Возвращается уникальный идентификатор, полученный в результате добавляния записи</returns>
        public async Task<int> AddSourceSystemAsync(SourceSystem system)
        {
            return await _userRepo.AddSourceSystemAsync(system);
        }

        /// <summary>
        /// Метод по обновлению параметров доступа к информационной системе в базу данных
        /// </summary>
        /// <param name="id">Идентификатор записи о параметрах доступа к источнику</param>
        /// <param name="ss">Параметры доступа к информационной системе</param>
        public async Task UpdateSourceSystemAsync(int id, SourceSystem ss)
        {
            // The id argument replaces any Id already in ss, so the argument wins. For example,
            // ss.Id = 3 with id = 7 updates record 7. This changes the caller's object, and a null
            // ss throws here before the repository is reached.
            ss.Id = id;
            await _userRepo.UpdateSourceSystemAsync(ss);
        }

        /// <summary>
        /// Метод по обновлению параметров доступа к хранилищу в базе данных
        /// </summary>
        /// <param name="stId">Идентификатор записи о параметрах доступа к хранилищу</param>
        /// <param name="st">Параметры доступа к хранилищу</param>
        public async Task UpdateStorageAsync(int stId, Storage st)
        {
            // Same rule as for source systems: stId replaces st.Id in place before the update, and
            // a null st throws here.
            st.Id = stId;
            await _userRepo.UpdateStorageAsync(st);
        }

        /// <summary>
        /// Метод по получению списка хранилищ из базы данных
        /// </summary>
        /// <returns>Возвращается список краткой информации о хранилищах</returns>
        public async Task<List<StorageQuickLook>> GetStoragesAsync()
        {
            // ToList copies the repository's sequence into a new List, which matches the declared
            // return type.
            return (await _userRepo.GetStoragesAsync()).ToList();
        }

        /// <summary>
        /// Метод по получению информации о хранилище по идентификатору
        /// </summary>
        /// <param name="stId">Идентификатор записи о хранилище в базе данных</param>
        /// <returns>Возвращается информация о хранилище при его наличии. В противном случае null</returns>
        public async Task<Storage> GetStorageAsync(int stId)
        {
            return await _userRepo.GetStorageOrDefaultAsync(stId);
        }

        /// <summary>
        /// Метод по получению информационных систем, привязанных к конкретному хранилищу из базы данных 
        /// </summary>
        /// <param name="stIds">Список уникальных идентификаторов записей о хранилище, к которым может быть привязана информационная система</param>
        /// <returns>Возвращается список краткой информации о информационных системах</returns>
        public async Task<List<SourceSystemQuickLook>> GetSourceSystemsAsync(List<int> stIds)
        {
            // stIds is passed on untouched. Callers that go through IUserBl may leave it out, and
            // then null is forwarded for the repository to handle.
            return (await _userRepo.GetSourceSystemsAsync(stIds)).ToList();
        }

        /// <summary>
        /// Метод по получению информации об информационной системе по идентификатору записи о ней в базе данных
        /// </summary>
        /// <param name="ssId">Идентификатор информационной системы</param>
        /// <returns>Возвращается информация об информационной системе при ее наличии. В противном случае NULL</returns>
        public async Task<SourceSystem> GetSourceSystemAsync(int ssId)
        {
            return await _userRepo.GetSourceSystemOrDefaultAsync(ssId);
        }

        /// <summary>
        /// Метод по удалению параметров доступа к хранилищу из базы данных
        /// </summary>
        /// <param name="stId">Идентификатор записи о параметрах доступа к хранилищу в базе данных</param>
        public async Task DeleteStorageAsync(int stId)
        {
            // There is no existence check here, so the repository decides what happens for an
            // unknown stId.
            await _userRepo.DeleteStorageAsync(stId);
        }

        /// <summary>
        /// Метод по удалению параметров доступа к информационной системе из базы данных
        /// </summary>
        /// <param name="ssId">Идентификатор записи с параметрами доступа к информационной системе в базе данных</param>
        /// <param name="stIds">Список уникальных идентификаторов записей о хранилищах в базе данных</param>
        public async Task DeleteSourceSystemAsync(int ssId, List<int> stIds)
        {
            // Both the source-system id and the storage ids go to the repository together, so it
            // is the repository that decides which records are removed.
            await _userRepo.DeleteSourceSystemAsync(ssId, stIds);
        }
    }
}

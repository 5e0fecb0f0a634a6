/*
 * Records report requests from client systems, lists them per system, and attaches results or
 * status changes, all through one shared ArchiveDbContext. Clients see only the generated
 * ExternalId Guid. The internal key is looked up from that Guid before a result is linked. Every
 * write commits at once with SaveChanges.
 */
using System;
using Archive.DAL.Base;
using Archive.DAL.Base.Entitys;
using static Archive.Enums.DocumentEnums;
using Archive.BE.RequestModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Archive.DAL.ReportRepository
{
    public interface IReportRepository
    {
        Task<Guid> SaveReportRequest(ReportRequest request);
        Task<List<Report>> GetReportList(int ssId);
        Task SaveReportResult(ReportRequest reportRequest, string report);
        Task SetReportStatus(Guid reportId, ReportStatusEnum status);
    }

    public class ReportRepository : IReportRepository
    {
        protected ArchiveDbContext dbContext;

        public ReportRepository(ArchiveDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Whatever the request holds, this creates a PeriodicalFacts report in ReportInCreate
        /// status, stamped with local time. It returns the new Guid, or Guid.Empty when SaveChanges
        /// wrote no rows.
        /// </summary>
        public async Task<Guid> SaveReportRequest(ReportRequest request)
        {
            var externalId = Guid.NewGuid();
            await dbContext.Reports.AddAsync(new ReportEntity()
            {
                CreateDate = DateTime.Now,
                ExternalId = externalId,
                Parameters = request.GetParams(),
                ReportType = ReportTypeEnum.PeriodicalFacts,
                ReportStatus = ReportStatusEnum.ReportInCreate,
                SourceSystemId = request.SourceSystemId
            });

            return dbContext.SaveChanges() > 0 ? externalId : Guid.Empty;
        }

        public Task<List<Report>> GetReportList(int ssId)
        {
            // The query runs synchronously and is wrapped in a completed task. A system with no
            // reports gets an empty list.
            return Task.FromResult(dbContext.Reports.Where(d => d.SourceSystemId == ssId).Select(d => new Report()
            {
                Id = d.ExternalId,
                Status = d.ReportStatus,
                Type = d.ReportType,
                CreateDate = d.CreateDate
            }).ToList());
        }

        public async Task SaveReportResult(ReportRequest reportRequest, string report)
        {
            // First throws InvalidOperationException when no report has this Guid, so nothing is
            // added.
            var reportEntity = dbContext.Reports.First(d => d.ExternalId == reportRequest.Id);
            await dbContext.ReportsResult.AddAsync(new ReportsResultEntity()
            {
                ReportId = reportEntity.Id,
                Result = report
            });
            // The new status and the result row go through the same SaveChanges call.
            reportEntity.ReportStatus = ReportStatusEnum.ReportCreated;
            dbContext.SaveChanges();
        }

        public Task SetReportStatus(Guid reportId, ReportStatusEnum status)
        {
            // This throws like First when the Guid is unknown, so the task is never returned.
            var entity = dbContext.Reports.First(d => d.ExternalId == reportId);
            entity.ReportStatus = status;
            dbContext.SaveChanges();
            return Task.CompletedTask;
        }
    }
}

/*
 * Saves an incoming container and returns its Guid, as a ValueTask.
 */
using Archive.BE.File;
using System;
using System.Threading.Tasks;

namespace Archive.BL.DocumentLogic;

public interface IDocumentSavingBlSimplified
{
    ValueTask<Guid> SaveIncomeDocumentSimplified(Container doc);
}

/*
 * Disposable database access that sets, reads and checks superuser thumbprints, reporting outcomes
 * as Result values.
 */
using System;

namespace Archive.Config.Models;

internal interface IDatabaseCommandRepository : IDisposable
{
    Result SetSuperuserThumbprint(string thumbprint);

    Result<bool> ExistsThumbprint(string thumbprint);

    Result<string> GetSuperuserThumbprint();
}

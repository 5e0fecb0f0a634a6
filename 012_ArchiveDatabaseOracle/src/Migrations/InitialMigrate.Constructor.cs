/*
 * Gives the partial InitialMigrate migration class an empty public parameterless constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Archive.Database.Oracle.Migrations
{
    internal partial class InitialMigrate : Migration
    {
        public InitialMigrate()
        {
        }
    }
}

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Archive.Database.Oracle.Migrations
{
    public partial class InitialMigrate : Migration
    {
        /// <summary>
        /// Parameterless constructor lets the migrations runner instantiate this class.
        /// </summary>
        public InitialMigrate()
        {
        }
    }
}

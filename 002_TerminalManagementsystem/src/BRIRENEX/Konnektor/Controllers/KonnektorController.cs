/*
 * One part of an MVC controller open only to authorized callers; it keeps the injected database
 * context and configuration and fetches a user's granted functions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Net.NetworkInformation;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Controllers
{
    using KonnektorModel = BRIRENEX.Konnektor.Models.Konnektor;

    [Authorize]
    public partial class KonnektorController : Controller
    {
        private readonly TMSContext _context;
        private Microsoft.Extensions.Configuration.IConfiguration _configuration;

        /// <summary>
        /// Static, so one instance is shared by every request and every controller instance.
        /// </summary>
        private static KonnektorExport _konnektorExport = new();

        /// <summary>
        /// Initial and maximum count of one lets only one caller hold it at a time, across all
        /// requests.
        /// </summary>
        private static SemaphoreSlim _semaphoreConfig = new(1, 1);

        public KonnektorController(TMSContext context, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }

        /// <summary>
        /// Builds a new MasterData over this request's context on each call.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            MasterData masterdata = new MasterData(_context);
            
            return await masterdata.getGrantedFunctionList(user);
        }
    }
}
